using System.Threading;

/// <summary>
/// Runs ThreadFunction on a worker thread. Update is polled from the main thread: it returns false
/// while the thread runs and, once it has finished, calls OnFinished there and returns true.
/// </summary>
public abstract class ThreadedJob {

	private Thread hilo;

	public void Start () {
		hilo = new Thread (ThreadFunction);
		hilo.Start ();
	}

	public bool Update () {
		if (!hilo.Join (0)) {
			return false;
		}
		OnFinished ();
		return true;
	}

	protected abstract void ThreadFunction ();

	protected virtual void OnFinished () {
	}
}
