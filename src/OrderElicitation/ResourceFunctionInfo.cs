/*
 * Gives one resource function's score curve, cost curve, event id and service.
 */
namespace OrderElicitation
{
    public interface ResourceFunctionInfo
    {
        CertainPlfInfo ScorePlf { get; }
        CertainPlfInfo CostPlf { get; }
        string EventId { get; }
        string Service { get; }
    }
}
