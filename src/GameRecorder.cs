/*
 * Records the player's input and traffic spawns on each physics step, and can replay a stored
 * record with a second car. Awake sets the static instance and a fresh GameRecord for the current
 * car. FixedUpdate starts recording once RaceManager.ReadyToStart holds and writes input each
 * step. When the race finishes it stops, disables itself and saves the record as JSON under
 * persistentDataPath. While reading, each step feeds frameCounter to every GameRecordReader and
 * spawns recorded traffic. frameCounter advances only while recording or reading, so recorded and
 * replayed frame numbers line up. The static API needs Awake to have run.
 */
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;

using UnityEngine;

public class GameRecorder : MonoBehaviour
{
	static GameRecorder instance;
	
	static GameRecord RecordWriting;
	public static GameRecord RecordReading;
	static List<GameRecordReader> RecordReaders;
	
	bool isRecording;
	bool isReading;
	
	int frameCounter;
	int trafficReadingIndex = 0;
	
	void Awake ()
	{
		instance = this;
		RecordWriting = new GameRecord(ProfileData.Instance.PlayerData.IdCurrentCar);
		RecordReaders = new List<GameRecordReader>();
	}
	
	void FixedUpdate ()
	{
		// PauseRecord clears isRecording, but this check starts recording again on the next step
		// while ReadyToStart holds.
		if (!isRecording && RaceManager.ReadyToStart)
		{
			StartRecord();
		}

		if (!RaceManager.ReadyToStart)
		{
			return;
		}
		
		if (isRecording)
		{
			if (RaceManager.RaceFinished)
			{
				isRecording = false;
				enabled = false;
				saveTrackDataLocaly(RecordWriting);
			}
			else
			{
				writeInput();
			}
		}
		
		// isReading is set only by initializeReader.
		if (isReading)
		{
			for (int i = 0; i < RecordReaders.Count; i++)
				RecordReaders[i].UpdateReader(frameCounter);
				
			readTraffic();
		}
		
		if (isRecording || isReading)
		{
			frameCounter++;
		}
	}
	
	public static void SetRecordForReading(GameRecord record)
	{
		RecordReading = record;
	}
	
	void readTraffic()
	{
		// Once there is no traffic or every entry has been spawned, tournament traffic is switched
		// off on every step.
		if (RecordReading.data.trafficData == null || RecordReading.data.trafficData.Count <= trafficReadingIndex)
		{
			TrafficManager.SetTournamentTrafficActive(false);
			return;
		}
		float playerZ = CarController.Player.transform.position.z + 100f;
		// Bots are spawned once their recorded z is less than 100 ahead of the player; the index
		// moves past the last entry, after which traffic replay is switched off.
		while (RecordReading.data.trafficData[trafficReadingIndex].pz < playerZ)
		{
			TrafficManager.SpawnBotFromRecord(RecordReading.data.trafficData[trafficReadingIndex]);
			
			if (trafficReadingIndex < RecordReading.data.trafficData.Count - 1)
			{
				trafficReadingIndex++;
			}
			else
			{
				trafficReadingIndex++;
				TrafficManager.SetTournamentTrafficActive(false);
				break;
			}
		}
	}
	
	/// <summary>
	/// A held input is stored once per physics step. A hold of three steps starting at frame 10
	/// writes 10, 11 and 12.
	/// </summary>
	void writeInput()
	{
		if (InputManager.IsBreak)
		{
			addInput(RecordInputType.Brake);
		}

		if (InputManager.IsGo)
		{
			addInput(RecordInputType.Gas);
		}

		if (InputManager.IsLeft)
		{
			addInput(RecordInputType.Left);
		}

		if (InputManager.IsRight)
		{
			addInput(RecordInputType.Right);
		}
	}
	
	#region Public API

	public static void StartRecord()
	{
		instance.isRecording = true;
	}

	public static void PauseRecord()
	{
		instance.isRecording = false;
		instance.isReading = false;
	}

	/// <summary>
	/// Spawns are stored only while recording, stamped with the current frame.
	/// </summary>
	public static void AddTrafficBot(int carId, float speed, int line, float offsetX, float posZ)
	{
		if (instance.isRecording)
		{
			RecordWriting.data.trafficData.Add(new TrafficCarRecord(instance.frameCounter, carId, line, offsetX, posZ, speed));
		}
	}
	
	#endregion
	
	void addInput(RecordInputType type)
	{
		if (isRecording)
		{
			switch (type)
			{
				case RecordInputType.Brake:
					RecordWriting.data.breakInput.Add(new InputRecord(frameCounter));
					break;
				case RecordInputType.Gas:
					RecordWriting.data.gasInput.Add(new InputRecord(frameCounter));
					break;
				case RecordInputType.Left:
					RecordWriting.data.turnLeftInput.Add(new InputRecord(frameCounter));
					break;
				case RecordInputType.Right:
					RecordWriting.data.turnRightInput.Add(new InputRecord(frameCounter));
					break;
			}
		}
	}
	
	/// <summary>
	/// OnBeforeSerialize runs first, so only the compressed string and the race details reach the
	/// JSON, and data is null afterward. The tick count in the file name gives each save a new
	/// file. Any exception is logged.
	/// </summary>
	private void saveTrackDataLocaly(GameRecord record)
	{
		Debug.Log("Try to save record");
		record.score = ScoreManager.Score;
		try
		{
			record.OnBeforeSerialize();
			string json = JsonConvert.SerializeObject(record);
			
			string path = Path.Combine(Application.persistentDataPath, $"trackrecord-{System.DateTime.Now.Ticks}.json");
			Debug.Log($"Record path: {path}");
			File.WriteAllText(path, json);
		}
		catch (System.Exception e)
		{
			Debug.LogError($"Save track localy exception: {e.Message}");
		}
	}
	
	/// <summary>
	/// Takes the first file in persistentDataPath whose path contains "trackrecord". If there is
	/// none, the path stays empty, File.Exists fails and nothing is loaded.
	/// </summary>
	private void tryToReadTrackDataLocaly()
	{
		Debug.Log("Try to read local record");
		try
		{
			string track_path = string.Empty;
			
			string[] dirInfo = Directory.GetFiles(Application.persistentDataPath);
			foreach (var item in dirInfo)
			{
				if (item.Contains("trackrecord"))
				{
					track_path = item; 
					break;
				}
			}
			
			Debug.Log($"file path: {track_path}");
			if (File.Exists(track_path))
			{
				string json = File.ReadAllText(track_path);
				var record = JsonUtility.FromJson<GameRecord>(json);
				record.OnAfterDeserialize();
				RecordReading = record;
				initializeReader();
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError($"Read track localy exception: {e.Message}");
		}
	}
	
	/// <summary>
	/// Spawns the recorded car at the origin, attaches a GameRecordReader fed from RecordReading,
	/// and registers it. It then turns on reading and tournament traffic.
	/// </summary>
	void initializeReader()
	{
		int id = RecordReading.carId;
		Automobile c = GameData.Instance.GameDataBase.GetCarById(id);
		GameObject carObject = Singleton<GameManager>.Instance.LoadedCar(c.NameId, id);
		Transform t = Instantiate<GameObject>(carObject).transform;

		CarController carController = t.GetComponent<CarController>();
		t.transform.position = Vector3.zero;
		GameRecordReader recordReader = t.gameObject.AddComponent<GameRecordReader>();
		recordReader.SetRecord(RecordReading);

		carController.updatePlayerAI();


		RecordReaders.Add(recordReader);
		isReading = true;
		TrafficManager.SetTournamentTrafficActive(true);
	}
}
