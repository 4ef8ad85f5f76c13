/*
 * Declares a delegate that turns one QueryInfo into another, and a listener contract that
 * processes Request and MethodCall objects and has a settable default handler name.
 */
namespace Framework
{
    public delegate QueryInfo FindByQueryInfo(QueryInfo info);
}
namespace Framework.Messaging
{
    public interface IListener
    {
        string DefaultHandler { get; set; }
        void ProcessRequest(Request req);

        void ProcessObject(MethodCall obj);
    }


}
