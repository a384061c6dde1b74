/*
 * Parses integers from strings and folds them into a minimum, maximum, sum or product, passing
 * over text that does not parse. Main prints the maximum of the command-line arguments, and
 * booleanIndicator maps text to 1 or 0.
 */
using System;

namespace SpaceTime.Utilities
{
    public class MathUtilities
    {
		public static void Main(string[] args)
		{
			Console.WriteLine(max(args));
		}
		
		public static int min(params string[] args)
		{
			// A single argument is parsed outside any try, so text that does not parse throws
			// here.
			if(args.Length == 1) return Int32.Parse(args[0]);
			bool first = false;
			// With no arguments, this starting value is what is returned.
			int result = int.MaxValue;
			int i;
			for(i = 0; (i < args.Length) && (!first);i++)
			{
				try
				{
					first = true;
					result = Int32.Parse(args[i]);
				} catch(Exception e) {}
			}
			for(;i < args.Length;i++)
			{
				try
				{
					result = Math.Min(Int32.Parse(args[i]),result);
				} catch(Exception e) {}
			}
			return result;
		}
		
		public static int max(params string[] args)
		{
			if(args.Length == 1) return Int32.Parse(args[0]);
			bool first = false;
			int result = int.MinValue;
			int i;
			for(i = 0; (i < args.Length) && (!first);i++)
			{
				try
				{
					first = true;
					result = Int32.Parse(args[i]);
				} catch(Exception e) {}
			}
			for(;i < args.Length;i++)
			{
				try
				{
					result = Math.Max(Int32.Parse(args[i]),result);
				} catch(Exception e) {}
			}
			return result;
		}
		
		public static int sum(params string[] args)
		{
			// Entries that do not parse add nothing; e.g. "2","x","5" gives 7.
			int total = 0;
			for(int i = 0; i < args.Length;i++)
			{
				try
				{
					total += Int32.Parse(args[i]);
				} catch(Exception e) {}
			}
			return total;
		}
		
		public static int product(params string[] args)
		{
			// An empty list gives 1.
			int total = 1;
			for(int i = 0; i < args.Length;i++)
			{
				try
				{
					total *= Int32.Parse(args[i]);
				} catch(Exception e) {}
			}
			return total;
		}

		public static int booleanIndicator(string arg)
		{
			// Matches yes or true in any letter case, or text parsing to 1; anything else, bad
			// numbers included, gives 0.
			if(arg.ToLower().Equals("yes")) return 1;
			else if(arg.ToLower().Equals("true")) return 1;
			try
			{
				int val = Int32.Parse(arg);
				if(val == 1) return 1;
			} catch(Exception e) {}
			return 0;
		}
    }
}
