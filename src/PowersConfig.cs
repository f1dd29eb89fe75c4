/*
 * A serializable list of every power definition, starting out empty.
 */
using System.Collections.Generic;

[System.Serializable]
public class PowersConfig  {
    public List<BrareLix.Model.PowerDefinition> AllPowerDefinitions = new List<BrareLix.Model.PowerDefinition>();
}
