/*
 * Outcome codes for a user identity check, numbered explicitly from zero to five.
 */
using ftd2xx;
using Renmeza.Torridon.BinaryCommands;

namespace Renmeza.Torridon.Terminal {
    public enum UserAccesControlState {
        UserIdCanceled = 0,
        UserIdSpecified = 1,
        UserIdInvalid = 2,
        UserIdNoPermission = 3,
        UserIdNotFoundInCmd = 4,
        UserIdNoLongerRequired = 5
    };


}
