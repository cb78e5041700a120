/*
 * Outcome of proposing a special offer, including the user rejecting it.
 */
namespace PosSmartDevices.Enum
{
    public enum ApplyOfferState
    {
        OfferNotApplyUserReject = 0,
        OfferAppliedUserAccept = 1,
        ThereIsNoOfferToApply = 2
    }
}
