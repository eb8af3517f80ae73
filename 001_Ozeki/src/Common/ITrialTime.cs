/*
 * Reports the remaining trial days and raises TimeExpired as a plain EventHandler event.
 */
using System;

namespace Ozeki.Common
{
  internal interface ITrialTime
  {
    event EventHandler TimeExpired;

    int RemainingDays { get; }
  }
}
