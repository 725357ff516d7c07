/*
 * Signature for reporting progress on an id, with a bool callback that receives the outcome.
 */
using System;

namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
