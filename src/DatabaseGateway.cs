/*
 * Wraps Firebase Realtime Database reads and value-changed subscriptions in static methods that
 * take paths and report through callbacks. Init must run before LoadServers, WatchRoom or
 * UnWatchRoom, since those use the servers reference it caches. The other methods fetch a fresh
 * reference from the default database each call. Load callbacks run inside a ContinueWith
 * continuation and receive null when the read faults.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;
using Firebase;
using Firebase.Unity.Editor;
using UnityEngine;

public sealed class DatabaseGateway
{
	private static DatabaseReference _serversRef;

	/// <summary>
	/// Sets the database URL on the default Firebase app, then caches the reference to the
	/// top-level servers node.
	/// </summary>
	public static void Init(string url, string userId = "")
	{
		FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, url);

		_serversRef = FirebaseDatabase.DefaultInstance.GetReference("servers");
	}

	public static void Load(string path, Action<DataSnapshot> callback)
	{
		Debug.Log("...loading " + path + " from database.");
		FirebaseDatabase.DefaultInstance
			.GetReference(path)
			.GetValueAsync().ContinueWith(task => {
				if (task.IsFaulted)
				{
					// Handle the error...
					foreach (var e in task.Exception.InnerExceptions)
					{
						Debug.LogError(e.Message);
					}
					callback(null);
				}
				else if (task.IsCompleted)
				{
					callback(task.Result);
				}
			});
	}

	/// <summary>
	/// Keeps only children whose filter.Key child equals filter.Value; a pair ("level", 3) selects
	/// entries whose level is 3. Faults here are not logged, unlike the other Load.
	/// </summary>
	public static void Load(string path, KeyValuePair<string, double> filter, Action<DataSnapshot> callback)
	{
		FirebaseDatabase.DefaultInstance
			.GetReference(path).OrderByChild(filter.Key).EqualTo(filter.Value)
			.GetValueAsync().ContinueWith(task => {
				if (task.IsFaulted)
				{
					// As in the other Load, a failure calls the callback with null.
					callback(null);
				}
				else if (task.IsCompleted)
				{
					callback(task.Result);
				}
			});
	}

	public static DatabaseReference GetRef(string path)
	{
		return FirebaseDatabase.DefaultInstance.GetReference(path);
	}

	public static void LoadServers(Action<Dictionary<string, object>> callback)
	{
		_serversRef.GetValueAsync().ContinueWith(task => {
			if (task.IsFaulted)
			{
				callback(null);
			}
			else if (task.IsCompleted)
			{
				// The servers node is expected to hold child entries, which the database returns
				// as a string-keyed dictionary.
				callback((Dictionary <string, object>)task.Result.Value);
			}
		});
	}

	public static void Watch(string path, string child, EventHandler<ValueChangedEventArgs> handler)
	{
		FirebaseDatabase.DefaultInstance.GetReference(path).Child(child).ValueChanged += handler;
	}

	/// <summary>
	/// Removal only takes effect for the same delegate that was passed to Watch with the same path
	/// and child.
	/// </summary>
	public static void UnWatch(string path, string child, EventHandler<ValueChangedEventArgs> handler)
	{
		FirebaseDatabase.DefaultInstance.GetReference(path).Child(child).ValueChanged -= handler;
	}

	public static void WatchRoom(string server, int room, EventHandler<ValueChangedEventArgs> modeChange, EventHandler<ValueChangedEventArgs> usersChange)
	{
		// Rooms sit at servers/<server>/data/rooms/<room>, so room 2 on server "eu" watches
		// servers/eu/data/rooms/2/state and its users sibling.
		_serversRef.Child(server).Child("data/rooms/" + room).Child("state").ValueChanged += modeChange;
		_serversRef.Child(server).Child("data/rooms/" + room).Child("users").ValueChanged += usersChange;
	}

	public static void UnWatchRoom(string server, int room, EventHandler<ValueChangedEventArgs> modeChange, EventHandler<ValueChangedEventArgs> usersChange)
	{
		_serversRef.Child(server).Child("data/rooms/" + room).Child("state").ValueChanged -= modeChange;
		_serversRef.Child(server).Child("data/rooms/" + room).Child("users").ValueChanged -= usersChange;
	}
}
