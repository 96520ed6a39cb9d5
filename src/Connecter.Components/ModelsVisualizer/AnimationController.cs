/*
 * Plays a looping frame animation. RunAsync calls the frame callback for time values 0 through
 * Duration, then resets the counter and waits between frames to hold TicksPerSecond.
 * CurrentTimeValue is public and changes every frame.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer
{
	internal class AnimationController
	{
		private readonly AnimationInfo mAnimationInfo;
		private readonly CancellationToken mCancellationToken;
		private readonly Action<int> mProcessFrame;

		public int CurrentTimeValue;

		public AnimationController(AnimationInfo animationInfo, CancellationToken cancellation, Action<int> processFrame)
		{
			mAnimationInfo = animationInfo;
			mCancellationToken = cancellation;
			mProcessFrame = processFrame;
		}

		public async Task RunAsync()
		{
			try
			{
				int delta = 0;
				var renderingStopwatch = new Stopwatch();
				var stopwatch = new Stopwatch();
				stopwatch.Start();
				for (CurrentTimeValue = 0; CurrentTimeValue <= mAnimationInfo.Duration; CurrentTimeValue++)
				{
					// Task.Delay is not given the token, so cancellation is noticed at the start
					// of the next frame. The exception is swallowed below, and RunAsync then
					// completes normally.
					mCancellationToken.ThrowIfCancellationRequested();
					renderingStopwatch.Reset();
					renderingStopwatch.Start();
					mProcessFrame(CurrentTimeValue);
					if (CurrentTimeValue == mAnimationInfo.Duration)
					{
						CurrentTimeValue = 0;
					}

					renderingStopwatch.Stop();
					int sleepTime = CalculateSleepTime(
						(int)renderingStopwatch.ElapsedMilliseconds,
						(int)mAnimationInfo.TicksPerSecond, CurrentTimeValue, ref delta);
					await Task.Delay(sleepTime);
				}

				stopwatch.Stop();
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// The return value is the sleep time, and delta carries frame-time overrun to repay from
		/// later frames. Example at 30 ticks per second (target 33 ms): a 50 ms render sleeps 1 and
		/// sets delta to 18. A following 10 ms render has 23 ms free, so it sleeps 5 and delta
		/// returns to 0.
		/// </summary>
		private int CalculateSleepTime(
			int renderingDuration, int ticksPerSecond, int tick, ref int delta)
		{
			int targetTickTime = 1000 / ticksPerSecond;
			int avaialbleTimeForSleep = targetTickTime - renderingDuration;
			int sleepTime = 0;

			if (avaialbleTimeForSleep >= 0)
			{
				if (delta >= avaialbleTimeForSleep)
				{
					delta = delta - avaialbleTimeForSleep;
				}
				else
				{
					sleepTime = avaialbleTimeForSleep - delta;
					delta = 0;
				}
			}
			else
			{
				sleepTime = 1;
				delta = delta + (avaialbleTimeForSleep * -1) + sleepTime;
			}

			return sleepTime;
		}
	}
}
