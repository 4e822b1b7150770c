/*
 * Each device command pairs a command type, an optional parameter object and an untyped reply
 * callback. CommandFactory builds these commands and adapts each caller's typed callback into that
 * untyped form, converting or rejecting the reply data. Senders report results through
 * InvokeAction or InvokeSuccessAction, which hand a CommandResponseStatus and the data to the
 * callback. CommandWrapper stamps a command with its send time and a timeout, so a periodic check
 * can report the command as Expired.
 */
using System;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Commands
{
    public sealed class Command
    {
        public CommandType Type { get; }
        public CommandAction Action { get; }
        public object Parameters { get; }

        /// <summary>
        /// Pattern-matches Parameters against T and gives false with default(T) on a mismatch or
        /// null. Example: SetTargetPower stores a boxed int, so GetTypedParam&lt;int&gt; succeeds
        /// but GetTypedParam&lt;double&gt; fails, because unboxing does not convert.
        /// </summary>
        public bool GetTypedParam<T>(out T typedParam)
        {
            if (Parameters is T casted)
            {
                typedParam = casted;
                return true;
            }

            typedParam = default;
            return false;
        }

        /// <summary>
        /// Commands built this way have null Parameters.
        /// </summary>
        public Command(CommandType type, CommandAction action) : this(type, null, action)
        {
            
        }

        public Command(CommandType type, object parameters, CommandAction action)
        {
            Type = type;
            Action = action;
            Parameters = parameters;
        }

        /// <summary>
        /// When Action is null, no reply was requested and the response and data are dropped.
        /// </summary>
        public void InvokeAction(CommandResponseCode responseCode, object responseData = null)
        {
            Action?.Invoke(new CommandResponseStatus(Type, responseCode), responseData);
        }

        public void InvokeSuccessAction(object responseData = null)
        {
            Action?.Invoke(new CommandResponseStatus(Type, CommandResponseCode.Success), responseData);
        }

        /// <summary>
        /// Mixes the type, the action and the parameters with the multiply-by-397 and xor pattern.
        /// unchecked lets the multiplication wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int) Type;
                hashCode = (hashCode * 397) ^ (Action != null ? Action.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Parameters != null ? Parameters.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
    
    /// <summary>
    /// Each factory method stores the typed argument in Parameters and wraps the typed callback.
    /// Reply data must be of the callback's type or convertible to it, or the callback gets
    /// TypeMismatch.
    /// </summary>
    public static class CommandFactory
    {
        public static Command GetBatteryLevel(Action<CommandResponseStatus, int?> action = null)
        {
            return new Command(CommandType.GetBatteryLevel, InjectCommandAction(action));
        }

        public static Command GetCrankLength(Action<CommandResponseStatus, double?> action = null)
        {
            return new Command(CommandType.RequestCrankLength, InjectCommandAction(action));
        }

        public static Command SetCrankLength(double crankLength, Action<CommandResponseStatus> action = null)
        {
            return new Command(CommandType.SetCrankLength, crankLength, InjectCommandAction(action));
        }

        public static Command SetTargetPower(int targetPower, Action<CommandResponseStatus, int?> action = null)
        {
            return new Command(CommandType.SetTargetPower, targetPower, InjectCommandAction(action));
        }

        /// <summary>
        /// The cast to Action&lt;CommandResponseStatus&gt; selects the non-generic
        /// InjectCommandAction overload, which turns null into a null CommandAction, so these
        /// commands get no callback.
        /// </summary>
        public static Command StartTraining()
        {
            return new Command(CommandType.StartTraining, InjectCommandAction((Action<CommandResponseStatus>)null));
        }

        public static Command PauseTraining()
        {
            return new Command(CommandType.PauseTraining, InjectCommandAction((Action<CommandResponseStatus>)null));
        }

        public static Command ResumeTraining()
        {
            return new Command(CommandType.ResumeTraining, InjectCommandAction((Action<CommandResponseStatus>)null));
        }

        public static Command StopTraining()
        {
            return new Command(CommandType.StopTraining, InjectCommandAction((Action<CommandResponseStatus>)null));
        }

        public static Command SetSimModeParam(SimModeParameters parameters, Action<CommandResponseStatus, SimModeParameters> action = null)
        {
            return new Command(CommandType.SetSimParameters, parameters, InjectCommandAction(action));
        }

        public static Command SetSystemWeight(Action<CommandResponseStatus> action = null)
        {
            return new Command(CommandType.SetSystemWeight, InjectCommandAction(action));
        }

        public static Command GetCalibrationType(Action<CommandResponseStatus, Calibration.RollDownCalibrationType?> action = null)
        {
            return new Command(CommandType.GetRollDownCalibrationType, InjectCommandAction(action));
        }

        public static Command RequestFtmsControl(Action<CommandResponseStatus> action = null)
        {
            return new Command(CommandType.RequestFtmsControl, InjectCommandAction(action));
        }

        public static Command RequestAntPage(byte[] data, Action<CommandResponseStatus> action = null)
        {
            return new Command(CommandType.RequestAntPage, data, InjectCommandAction(action));
        }

        /// <summary>
        /// The reply data is discarded; the callback receives only the status.
        /// </summary>
        private static CommandAction InjectCommandAction(Action<CommandResponseStatus> action)
        {
            if(action == null) return null;
            
            return (status, data) => { action(status); };
        }
        
        /// <summary>
        /// Adapter for value-type results: null data reaches the callback as a null T?, and data of
        /// another type is converted or rejected first.
        /// </summary>
        private static CommandAction InjectCommandAction<T>(Action<CommandResponseStatus, T?> action) where T:struct
        {
            if(action == null) return null;
            
            return (status, data) => 
            {  
                // Devices answer numbers in their own width (short, ushort...): widen them to T
                if (data != null && data is not T && data.GetType().IsPrimitive && typeof(T).IsPrimitive)
                {
                    // Example: for GetBatteryLevel (T = int), a ushort 80 becomes int 80, so the
                    // cast below succeeds. A double going to int is rounded, and a value outside
                    // T's range makes ChangeType throw OverflowException.
                    data = Convert.ChangeType(data, typeof(T));
                }

                // Data that still is not a T, such as a string or a non-primitive object, is
                // reported as TypeMismatch with null data rather than thrown.
                if (data != null && data is not T)
                {
                    action(new CommandResponseStatus(status.Type, CommandResponseCode.TypeMismatch), null);
                    return;
                }

                // Unboxes into T?, and null data stays null.
                action(status, (T?)data);
            };
        }

        /// <summary>
        /// Adapter for reference-type results such as SimModeParameters. Data of the wrong type
        /// gives TypeMismatch with null, and null data passes through with the original status.
        /// </summary>
        private static CommandAction InjectCommandAction<T>(Action<CommandResponseStatus, T> action) where T:class
        {
            if(action == null) return null;
            
            return (status, data) => 
            {
                if (data != null && data is not T)
                {
                    action(new CommandResponseStatus(status.Type, CommandResponseCode.TypeMismatch), default);
                    return;
                }

                action(status, data as T);
            };
        }
    }

    /// <summary>
    /// Status handed to every callback. IsSuccess is true only for Success, so codes such as
    /// Expired or TypeMismatch count as failures.
    /// </summary>
    public sealed class CommandResponseStatus
    {
        public CommandResponseCode ResponseCode { get; }
        public CommandType Type { get; }

        public bool IsSuccess => ResponseCode == CommandResponseCode.Success;

        public CommandResponseStatus(CommandType type, CommandResponseCode responseCode)
        {
            ResponseCode = responseCode;
            Type = type;
        }
    }

    /// <summary>
    /// StartTime must come from the same Clock that CheckInvalidateAndInvoke reads, or the expiry
    /// comparison is meaningless; DefaultCommandTimeout is 3 seconds.
    /// </summary>
    public class CommandWrapper
    {
        public static readonly TimeSpan DefaultCommandTimeout = TimeSpan.FromSeconds(3);

        public readonly Command Command;
        public readonly TimeSpan StartTime;
        public readonly BaseParams Params;
        public readonly TimeSpan CommandTimeout;

        public CommandWrapper(Command command, TimeSpan startTime, BaseParams baseParams = null):
            this(command, startTime, DefaultCommandTimeout, baseParams){}

        public CommandWrapper(Command command, TimeSpan startTime, TimeSpan timeout, BaseParams baseParams = null)
        {
            Command = command;
            StartTime = startTime;
            Params = baseParams;
            CommandTimeout = timeout;
        }

        /// <summary>
        /// Returns true and fires the callback with Expired once more than CommandTimeout has
        /// passed since StartTime. Nothing records that it fired, so the caller must drop the
        /// wrapper on true, or the next check fires again. Example: with StartTime 10 s and timeout
        /// 3 s, the check is false at 13 s (10 is not &gt; 10) and true at 13.1 s.
        /// </summary>
        public bool CheckInvalidateAndInvoke()
        {
            if (Clock.Now - CommandTimeout > StartTime)
            {
                Command.InvokeAction(CommandResponseCode.Expired);
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Simple holder with no range checks on the slope or the wind coefficient.
    /// </summary>
    public class SimModeParameters
    {
        public double Slope { get; }
        public double WindResistanceCoefficient { get; }

        public SimModeParameters(double slope, double windResistanceCoefficient)
        {
            Slope = slope;
            WindResistanceCoefficient = windResistanceCoefficient;
        }
    }
}
