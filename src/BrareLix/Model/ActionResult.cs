/*
 * Outcome of an action asked of the map or missile controllers. The names are also localisation
 * keys ("$" + name) of the message shown when an action is refused.
 */
namespace BrareLix.Model
{
    public enum ActionResult
    {
        ok,
        unknown_entity,
        unfulfilled_condition,
        cannot_pay_for_action,
        cannot_store_resources,
        entity_already_upgrading,
        no_room_to_place_building
    }
}
