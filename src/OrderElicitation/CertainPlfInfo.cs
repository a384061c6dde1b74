/*
 * Read access to an indexed list of x and y points, and a y value at any x.
 */
namespace OrderElicitation
{
	public interface CertainPlfInfo
	{
		double getX(int ix);
		double getY(int ix);
		int Size { get; }
		double getYatX(double x);
	}
}
