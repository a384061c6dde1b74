/*
 * Five possible answers, including maybe, sometimes and unknown.
 */
namespace OrderElicitation
{
	public enum YesNoMaybeSometimesUnknown
	{
		Yes, No, Maybe, Sometimes, Unknown
	}
}
