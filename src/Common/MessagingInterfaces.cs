/*
 * Declares the messaging contracts: a handler for one message type and a publisher for any type,
 * both asynchronous.
 */
using System.Threading.Tasks;

namespace Pegasus.Common.MessagingInterfaces
{
    public interface IHandle<T>
    {
        Task Handle(T message);
    }

    public interface IPublishEndpoint
    {
        Task Publish<T>(T message);
    }
}
