/*
 * Rush pricing defaults: one "HC" unit per job minute.
 */
using System;

namespace BrareLix.Model 
{
  [Serializable]
  public class GameConfig {
    public string rushJobMinuteCurrency = "HC";
    public int rushJobMinutePrice = 1;
  }
}
