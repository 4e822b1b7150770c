/*
 * Device contract: supported command types as flags, a check for given flags, and sending a single
 * command.
 */
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Accepts device commands.
    /// </summary>
    public interface IDeviceCommandProcessor
    {
        CommandType SupportedCommands { get; }

        bool SupportsCommands(CommandType flags);

        bool SendCommand(Command command);
    }
}
