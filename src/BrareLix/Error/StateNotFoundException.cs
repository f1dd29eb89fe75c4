/*
 * Exception whose message names a state missing from the entity definition identified by
 * gameDefId.
 */
namespace BrareLix.Error
{
    public class StateNotFoundException : BrarelixCustomException
    {
        public StateNotFoundException(string missingState,string gameDefId) : base(
            string.Format("[StateNotFoundException] The state {0} was not found in the EntityDefinitionModel {1}", missingState, gameDefId)
            )
        {
        }
    }
}
