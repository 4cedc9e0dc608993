/*
 * Declares IMessage, an interface with no members.
 */
namespace Pegasus.Common.Contracts.BaseDefinitions
{
    public interface IMessage
    {
    }
}
