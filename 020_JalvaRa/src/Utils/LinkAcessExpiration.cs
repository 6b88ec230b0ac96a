/*
 * Link expiration choices numbered 0 through 7 in increasing duration, ending with Never.
 */
namespace JalvaRa.Utils
{
    public enum LinkAcessExpiration
    {
        OneDay = 0,
        ThreeDays = 1,
        OneWeek = 2,
        OneMonth = 3,
        ThreeMonths = 4,
        SixMonths = 5,
        OneYear = 6,
        Never = 7
    }
}
