/*
 * Builds the multiplayer payloads for the main rider of a route training: a RiderInfo profile and
 * runtime data. Unity colors are converted to byte channels. First and last names are added only
 * for external online races. The online-race runtime data starts from the normal form, then
 * replaces its status and time using the finish result or the event clock.
 */
using MPCommon;
using MPCommon.Messages;
using Sydenor.Backend.Event;
using Sydenor.Backend.Training;
using UnityEngine;

namespace Sydenor.Backend.Network {
public static class NetworkRuntimeDataFactory {
	/// <summary>
	/// Each 0..1 channel is scaled and truncated, so 0.5 becomes 127 and 1.0 becomes 255; alpha is
	/// dropped.
	/// </summary>
	private static MPColor GetMPColor (Color color) => new MPColor(
		(byte) (color.r * 255),
		(byte) (color.g * 255),
		(byte) (color.b * 255)
	);

	public static RiderInfo CreateRiderInfo (RouteTraining training) {
		var riderInfo = new RiderInfo {
			Username = training.MainRider.Username,
			Id = training.MainRider.UserId,
			IsRace = training.Race,
			Gender = training.MainRider.Gender == User.UserGender.Female ? RiderGender.Female : RiderGender.Male,
			Color = GetMPColor(training.MainRider.UserColor),
			ColorSkin = GetMPColor(training.MainRider.SkinColor),
			JerseyId = (ushort) training.MainRider.JerseyId,
			Weight = (float) training.MainRider.Weight,
			AvatarUrl = training.MainRider.AvatarUrl,
			Ftp = (float) training.MainRider.Ftp,
			CountryCode = training.MainRider.CountryCode,
			Team = training.MainRider.Team,
			BikeId = (byte) training.MainRider.BikeType,
		};

		var raceTraining = training as RaceTraining;
		// The type check guards the cast, so raceTraining is used only when the training is a
		// RaceTraining.
		var isOnlineRace = training is RaceTraining && raceTraining.OnlineRace.IsExternal();
		if (isOnlineRace) {
			riderInfo.Firstname = training.MainRider.Firstname;
			riderInfo.Lastname = training.MainRider.Lastname;
		}

		return riderInfo;
	}

	public static RiderRuntimeData CreateNormalRuntimeData (RouteTraining training) {
		var riderRuntimeData = new RiderRuntimeData();
		var rider = training.MainRider;
		riderRuntimeData.Id = rider.UserId;
		var cadence = rider.GetCurrentValue(SydenorAttribute.Cadence);
		// Missing cadence stays NaN, but missing power is sent as 0.
		riderRuntimeData.Cadence = double.IsNaN(cadence) ? float.NaN : (float) cadence;
		var power = rider.GetCurrentValue(SydenorAttribute.Power);
		riderRuntimeData.Power = double.IsNaN(power) ? 0f : (float) power;

		//preliminary time for fastest time calculation
		riderRuntimeData.Time = 0;

		riderRuntimeData.Distance = (float) rider.RouteDistance;
		riderRuntimeData.Speed = (float) rider.Speed;

		// Prepared wins over paused, and paused wins over finished, when several flags are set.
		if (training.IsPrepared) {
			riderRuntimeData.Status = RiderStatus.Prepared;
		} else if (training.IsPaused) {
			riderRuntimeData.Status = RiderStatus.Paused;
		} else if (training.IsFinished) {
			riderRuntimeData.Status = RiderStatus.Finished;
		} else {
			riderRuntimeData.Status = RiderStatus.Running;
		}

		return riderRuntimeData;
	}

	public static RiderRuntimeData CreateOnlineRaceRuntimeData (RaceTraining training, SplitResult finishResult) {
		var data = CreateNormalRuntimeData(training);
		if (finishResult != null) {
			data.Status = RiderStatus.Finished;
			data.Time = finishResult.Time;
		} else if (training.IsPrepared) {
			data.Status = RiderStatus.Prepared;
			data.Time = 0;
		} else {
			data.Status = RiderStatus.Running;
			// EventTime is multiplied by 1000 and truncated, so 12.3456 becomes 12345.
			data.Time = (uint) (training.EventTime * 1000);
		}

		return data;
	}
}
}
