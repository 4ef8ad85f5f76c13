/*
 * Declares a single operation that hands a Request off for sending.
 */
namespace Framework.Messaging
{
    public interface IProducer
    {
        void Send(Request req);
    }
}
