using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Runs callbacks from other threads (cloud answers) on the main thread: they are queued under a
/// lock and run, in order, in the next Update.
/// </summary>
public class Threadlock : SingletonMonoBehaviour<Threadlock> {
	private readonly Queue<Action> queue = new Queue<Action>();

	public void RunOnMainThread(Action action) {
		if (action == null) {
			return;
		}
		lock (queue) {
			queue.Enqueue(action);
		}
	}

	void Update() {
		while (true) {
			Action action;
			lock (queue) {
				if (queue.Count == 0) {
					return;
				}
				action = queue.Dequeue();
			}
			// The lock is released before running, so a callback may queue another one.
			action();
		}
	}
}
