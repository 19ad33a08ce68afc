/*
 * Scene singleton that hands feeding work to an Evaluate object and runs seed evaluation on a
 * background thread unless all randomness is on. Each EvaluateSeeds call replaces the Evaluate
 * with one that works on a non-visual clone and gets a new serial number. CreateRandoms, FeedCell,
 * GetFeedMode and FinishUp forward to whichever Evaluate is current, and ready reports whether the
 * last thread has ended.
 */
using System.Threading;
using UnityEngine;

public class BoardFeeder : MonoBehaviour
{
	private static BoardFeeder feeder;

	private Thread solverThread;

	private FeederSettings feederSettings;

	private int ser;

	private volatile System.Random[] randoms;

	private Evaluate evaluate;

	public bool ready
	{
		get
		{
			if (solverThread == null)
			{
				return true;
			}
			return !solverThread.IsAlive;
		}
	}

	public static BoardFeeder GetInstance()
	{
		return feeder;
	}

	private void Awake()
	{
		// A second instance only logs; it neither registers nor builds its own Evaluate.
		if (feeder != null)
		{
			Debug.LogError("Feeder Singleton violation!");
			return;
		}
		evaluate = new Evaluate();
		feeder = this;
	}

	public void EvaluateSeeds(BoardState state)
	{
		EvaluateSeeds(state, FeedMode.Unknown);
	}

	public void EvaluateSeeds(BoardState state, FeedMode mode)
	{
		evaluate = new Evaluate();
		evaluate.originalState = state.CloneToNonVisual();
		evaluate.feederSettings = state.goal.feederSettings;
		evaluate.ser = ++ser;
		evaluate.mode = mode;
		// Sized by the first state's width and reused on later calls.
		if (randoms == null)
		{
			randoms = new System.Random[state.width];
		}
		state.random = false;
		if (ServerData.allRandom)
		{
			state.random = true;
		}
		if (state.random)
		{
			CreateRandoms(Random.Range(0, 10000), Mathf.Max(state.width, state.height));
			return;
		}
		evaluate.randoms = randoms;
		solverThread = new Thread(evaluate.EvaluateSeedsAction);
		solverThread.IsBackground = true;
		solverThread.Start();
	}

	public void CreateRandoms(int seed, int count)
	{
		evaluate.CreateRandoms(seed, count);
	}

	public bool FeedCell(ref BoardState state, int x, int y)
	{
		return evaluate.FeedCell(ref state, x, y);
	}

	public FeedMode GetFeedMode(BoardState state)
	{
		return evaluate.GetFeedMode(state);
	}

	public void FinishUp()
	{
		evaluate.FinishUp();
	}

	public void SetSeed(int seed, int count)
	{
		CreateRandoms(seed, count);
	}
}
