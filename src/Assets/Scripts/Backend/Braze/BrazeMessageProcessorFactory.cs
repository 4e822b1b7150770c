/*
 * Turns a Braze message into an application message chosen by its head string and publishes it on
 * the UI thread. Unknown heads are logged and dropped. msg001 and card002 keep their JSON as text,
 * while msgOpenActivity is parsed into its payload object first.
 */
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using PeldaRia.Logging;

namespace Sydenor.Backend.Braze
{
    /// <summary>
    /// Turns the messages of the Braze web SDK (<see cref="BrazeMsgData"/>) into the application messages
    /// of their kind.
    /// </summary>
    public static class BrazeMessageProcessorFactory
    {
        private const string Msg001Head = "msg001";
        private const string MsgOpenActivityHead = "msgOpenActivity";
        private const string Card002Head = "card002";

        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static void PublishSpecificMessage(IEventAggregator messenger, BrazeMsgData data)
        {
            // Null stands for an unknown head, so nothing is published for it.
            object message = CreateSpecificMessage(data);
            if (message == null)
            {
                log.Warn("Unknown Braze message: " + data.Head);
                return;
            }

            messenger.PublishOnUIThread(message);
        }

        private static object CreateSpecificMessage(BrazeMsgData data)
        {
            switch (data.Head)
            {
                case Msg001Head:
                    return new BrazeMsg001Message(data.Json);
                case MsgOpenActivityHead:
                    // Only this kind is parsed at creation. Nothing here catches errors from
                    // fastJSON, so they reach the caller of PublishSpecificMessage.
                    return new BrazeMsgOpenActivityMessage(
                        JSON.ToObject<BrazeMsgOpenActivityMessage.OpenActivityPayLoad>(data.Json));
                case Card002Head:
                    return new BrazeCard002Message(data.Json);
                default:
                    return null;
            }
        }
    }
}
