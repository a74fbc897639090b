/*
 * Data for a race replay. For each input (gas, brake, left, right) there is a list of the frame
 * numbers in which it was held. Traffic spawns are stored with frame, bot id, lane, x offset, z
 * position and speed. GameRecord carries race and car details and packs data into gzip-compressed
 * JSON in compressedTrackRecord. OnBeforeSerialize must run before writing, and OnAfterDeserialize
 * after reading.
 */
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class GameRecordData
{
	public List<InputRecord> gasInput;
	public List<InputRecord> breakInput;
	public List<InputRecord> turnRightInput;
	public List<InputRecord> turnLeftInput;
	public List<TrafficCarRecord> trafficData;
	
	public GameRecordData()
	{
		gasInput = new List<InputRecord>();
		breakInput = new List<InputRecord>();
		turnRightInput = new List<InputRecord>();
		turnLeftInput = new List<InputRecord>();
		trafficData = new List<TrafficCarRecord>();
	}
}

[System.Serializable]
public struct TrafficCarRecord
{
	public int f;//frame
	public int id;//botId
	public float ox;//offsetX
	public float pz;
	public float s;//speed
	public int l;//line
	
	/// <summary>
	/// The constructor takes line before offsetX, which differs from the field order.
	/// </summary>
	public TrafficCarRecord(int frame, int botId, int line, float offsetX, float posZ, float speed)
	{
		f = frame;
		id = botId;
		ox = offsetX;
		pz = posZ;
		s = speed;
		l = line;
	}
}

[System.Serializable]
public class GameRecord
{
	public int trackId;
	public GameType gameType;
	public TrackType trackType;
	public TrafficMode trafficMode;
	
	public string playerId;
	public string playerName;
	public int playerLevel;
	
	public int score;
	public int carId;
	public float carK;
	public int carLevel;
	
	public float ms;
	public float ac;
	public float c;
	
	public string compressedTrackRecord;
	public GameRecordData data;
	
	public GameRecord(int carId)
	{
		this.carId = carId;
		data = new GameRecordData();
	}
	
	/// <summary>
	/// Does nothing when compressedTrackRecord is null or empty. If unzipping or parsing throws,
	/// the exception is swallowed and data keeps its earlier value.
	/// </summary>
	public void OnAfterDeserialize()
	{
		if (string.IsNullOrEmpty(compressedTrackRecord) == false)
		{
			try
			{
				compressedTrackRecord = GZIP.Unzip(compressedTrackRecord);
				data = Newtonsoft.Json.JsonConvert.DeserializeObject<GameRecordData>(compressedTrackRecord);
				compressedTrackRecord = null;
			}
			catch (System.Exception)
			{
			}
			
			// A decoded record missing any of the four input lists is discarded as null.
			// trafficData is not checked.
			if (data != null &&
					(data.breakInput == null ||
						data.gasInput == null ||
						data.turnLeftInput == null ||
						data.turnRightInput == null)
				)
			{
				data = null;
			}
		}
	}

	/// <summary>
	/// data is cleared after packing, so until OnAfterDeserialize runs the object holds only the
	/// compressed string.
	/// </summary>
	public void OnBeforeSerialize()
	{
		if (data != null)
		{
			compressedTrackRecord = Newtonsoft.Json.JsonConvert.SerializeObject(data);
			compressedTrackRecord = GZIP.Zip(compressedTrackRecord);
			data = null;
		}
	}
}

[System.Serializable]
public struct InputRecord
{
	/// <summary>
	/// There is one entry for each frame in which the input was held.
	/// </summary>
	public int f; //frame
	
	public InputRecord(int frameIndex)
	{
		f = frameIndex;
	}
}
