/*
 * Declares an empty logging interface that has no members.
 */
namespace ZenteRo.Logger
{
    public interface ILogger
    {
    }
}
