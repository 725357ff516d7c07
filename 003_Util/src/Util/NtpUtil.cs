/*
 * Asks a web time service for the current time with an HTTP GET and parses the response body,
 * either as a coroutine enumerator or as an awaitable UniTask. Both return DateTime.MinValue when
 * the request fails, the status is not 200, or parsing throws; parse errors are logged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UniRx.Async;
using Util.Coroutines;
using Util.Tasks;

namespace Util
{
	public static class NtpUtil
	{
		public const string NtpUrl = "https://ntp-a1.nict.go.jp/cgi-bin/time";

		public static IEnumerator<DateTime> GetTimeAsync()
		{
			UnityWebRequest request = UnityWebRequest.Get(NtpUrl);
			request.SendWebRequest();

			while (!request.isDone)
			{
				// MinValue is also yielded while the request is pending, so only the final element
				// is the result.
				yield return DateTime.MinValue;
			}
			DateTime time = DateTime.MinValue;
			try
			{
				if (!request.isNetworkError && request.responseCode == 200)
				{
					// Expects day name, month name, day, 24-hour time, year and the literal JST,
					// parsed with the invariant culture, with no time-zone conversion.
					time = DateTime.ParseExact(request.downloadHandler.text.Trim(), "ddd MMM dd HH':'mm':'ss yyyy 'JST'", System.Globalization.DateTimeFormatInfo.InvariantInfo);
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(string.Format("{0}\n{1}", e.Message, e.StackTrace));
			}
			yield return time;
		}

		public static async UniTask<DateTime> GetTimeAsync(CancellationTokenSource cancel)
		{
			UnityWebRequest request = UnityWebRequest.Get(NtpUrl);
			request.SendWebRequest();
			await UniTaskUtil.WaitUntil(() => request.isDone, cancel);
			try
			{
				if (!request.isNetworkError && request.responseCode == 200)
				{
					return DateTime.ParseExact(request.downloadHandler.text.Trim(), "ddd MMM dd HH':'mm':'ss yyyy 'JST'", System.Globalization.DateTimeFormatInfo.InvariantInfo);
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(string.Format("{0}\n{1}", e.Message, e.StackTrace));
			}
			return DateTime.MinValue;
		}
	}
}
