/*
 * Numbers the update agent's event log entries in blocks of ten: 1000s agent status, 1010
 * detection, 1020s job acceptance and certificate or metadata checks, 1030s package download,
 * validation and update, 1040s the same for CVAD, 1050s VDA upgrade results, 1060s prerequisite
 * upgrades.
 */
namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Event log ids of the upgrade agent service.
    /// </summary>
    internal enum EventIds
    {
        AgentInfo = 1000,
        AgentError = 1001,
        UpdateAgentException = 1002,
        DetectionRuleMatched = 1010,
        AcceptedUpgradeJob = 1020,
        CertInvalid = 1021,
        MetadataInvalid = 1022,
        DownloadSucceded = 1030,
        DownloadFailed = 1031,
        ValidationFailed = 1032,
        UpdateFailed = 1033,
        CvadDownloadSucceded = 1040,
        CvadDownloadFailed = 1041,
        CvadValidationFailed = 1042,
        CvadUpdateFailed = 1043,
        SuccessfulVDAUpgrade = 1050,
        FailedVDAUpgrade = 1051,
        MsiPkgValidationFail = 1052,
        SuccessfulPrereqUpgrade = 1060,
        FailedPrereqUpgrade = 1061,
        PrereqPkgValidationFail = 1062
    }
}
