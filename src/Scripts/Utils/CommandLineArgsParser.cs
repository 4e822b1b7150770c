/*
 * Reads the process arguments as "-name value" pairs. When -list is absent, parsing stops early:
 * AllArgs is filled, TrainingMode stays ride, JerseyIdList stays null, and the numeric properties
 * stay 0. When -list is present, each later option gets its default if missing. A value that is
 * present but unparsable becomes 0, because TryParse writes 0 on failure.
 */
using System;
using System.Globalization;
using System.Linq;

namespace PeldaRia.Utils
{
  public class CommandLineArgsParser
  {
    public enum Mode
    {
      ride,
      race
    } // Mode

    public CommandLineArgsParser()
    {
      // Environment.GetCommandLineArgs puts the executable path first. The null check guarantees
      // FindArg always has an array to search.
      AllArgs = GetArgs() ?? new string[0];
      var ridersFilePath = FindArg("-list");
      if (string.IsNullOrEmpty(ridersFilePath))
      {
        return;
      }

      RidersFilePath = ridersFilePath;
      //--------------
      var ridersIndex = FindArg("-index");
      var startIndex = 0;
      if (!string.IsNullOrEmpty(ridersIndex))
      {
        // "-index abc" leaves startIndex at 0 because TryParse writes 0 on failure.
        int.TryParse(ridersIndex, out startIndex);
      }

      RidersIndex = startIndex;
      //--------------

      var riderCount = FindArg("-count");
      var count = 20;
      if (!string.IsNullOrEmpty(riderCount))
      {
        // An unparsable count gives 0, not 20.
        int.TryParse(riderCount, out count);
      }

      RidersCount = count;

      //--------------

      var id = FindArg("-id");
      var myRiderId = 25416; // my dev rider
      if (!string.IsNullOrEmpty(id))
      {
        int.TryParse(id, out myRiderId);
      }

      Id = myRiderId;

      //--------------

      var power = FindArg("-power");
      var myPower = 300;
      if (!string.IsNullOrEmpty(power))
      {
        int.TryParse(power, out myPower);
      }

      // Power, PowerOffset and PowerSeed store the absolute value, so "-power -250" gives 250.
      Power = Math.Abs(myPower);

      //--------------

      var powerOffset = FindArg("-poweroffset");
      var offset = 100;
      if (!string.IsNullOrEmpty(powerOffset))
      {
        int.TryParse(powerOffset, out offset);
      }
            PowerOffset = Math.Abs(offset);

      //--------------

      var powerSeed = FindArg("-powerseed");
      var seed = 10;
      if (!string.IsNullOrEmpty(powerSeed))
      {
        int.TryParse(powerSeed, out seed);
      }

      PowerSeed = Math.Abs(seed);

      //--------------

      var drop = FindArg("-dratio");
      var dratio = 0f;
      if (!string.IsNullOrEmpty(drop))
      {
        // The invariant culture means only a dot works as the decimal separator here.
        float.TryParse(drop, NumberStyles.Float, CultureInfo.InvariantCulture, out dratio);
      }

      DisconnectRatio = dratio;

      //--------------

      var ploss = FindArg("-ploss");
      var pl = 0f;
      if (!string.IsNullOrEmpty(ploss))
      {
        float.TryParse(ploss, NumberStyles.Float, CultureInfo.InvariantCulture, out pl);
      }

      PacketLoss = pl;

      //--------------

      var mode = FindArg("-mode");
      if (!string.IsNullOrEmpty(mode))
      {
        // "route", in any case, selects ride. Any other non-empty value selects race.
        TrainingMode = mode.ToLower().CompareTo("route") == 0 ? Mode.ride : Mode.race;
      }
      else
      {
        TrainingMode = Mode.ride;
      }

      //--------------

      var jersey = FindArg("-jersey");

      if (!string.IsNullOrEmpty(jersey))
      {
        try
        {
          // If any comma-separated entry fails int.Parse, the whole list is replaced by the
          // default set below.
          JerseyIdList = jersey.Split(',').Select(int.Parse).ToArray();
        }
        catch (Exception)
        {
          JerseyIdList = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 13, 14 };
        }
      }
      else
      {
        JerseyIdList = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 13, 14 };
      }
    }

    public string[] AllArgs { get; }
    /// <summary>
    /// True only when the -list value was found and is non-empty.
    /// </summary>
    public bool ShouldUseArgs => !string.IsNullOrEmpty(RidersFilePath);
    public string RidersFilePath { get; private set; }

    public int RidersIndex { get; private set; }

    public int RidersCount { get; private set; }

    public float PacketLoss { get; private set; }

    public float DisconnectRatio { get; private set; }

    public Mode TrainingMode { get; private set; }

    public int Power { get; private set; }

    public int PowerOffset { get; private set; }

    public int PowerSeed { get; private set; }

    public int[] JerseyIdList { get; private set; }

    public int Id { get; private set; }

    public static string[] GetArgs()
    {
      return Environment.GetCommandLineArgs();
    }

    /// <summary>
    /// Returns the token after the first exact, case-sensitive match of name. It returns null when
    /// the name is absent or is the last argument.
    /// </summary>
    public string FindArg(string name)
    {
      var index = Array.IndexOf(AllArgs, name);
      if (index < 0 || index >= AllArgs.Length - 1)
      {
        return null;
      }

      return AllArgs[index + 1];
    }
  } // class
}
