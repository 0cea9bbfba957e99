/*
 * Logging contract with one method per severity; each takes a message and an optional owner that
 * defaults to null.
 */
namespace ia.interfaces.logger
{
    public interface ILogger
    {
        void Init();
        void Debug(object message, object owner = null);
        void Info(object message, object owner = null);
        void Error(object message, object owner = null);
        void Warn(object message, object owner = null);
        void Fatal(object message, object owner = null);
    }
}
