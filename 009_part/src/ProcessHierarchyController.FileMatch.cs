using System;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;

public sealed partial class ProcessHierarchyController
{
    /// <summary>
    /// Keys of the fields of a process hierarchy request.
    /// </summary>
    private enum RecordFieldType : ushort
    {
        ProcessId = 0x0001,
        ExecutablePath = 0x0002,
    }

    /// <summary>
    /// The path, hash and publisher details of a file for the rule conditions. A detail that the
    /// policy engine cannot give stays null, so the conditions on the path still apply.
    /// </summary>
    private void GetFileMatchInfo(string filePath, out GeneralFileMatchInfo matchInfo)
    {
        matchInfo = new GeneralFileMatchInfo();
        matchInfo.Path = filePath;
        try
        {
            AppIdPolicyHelperClass appIdPolicyHelper = new AppIdPolicyHelperClass();
            matchInfo.Hash = new GeneralFileHash(appIdPolicyHelper.CalculateFileHash(filePath));

            string publisherName, publisherProduct, fileName;
            ulong fileVersionValue;
            appIdPolicyHelper.CalculateFilePublisher(filePath, out publisherName, out publisherProduct, out fileName, out fileVersionValue);
            matchInfo.Publisher = publisherName;
            matchInfo.Product = publisherProduct;
            matchInfo.Name = fileName;
            matchInfo.Version = new FileVersion(fileVersionValue).ToString();
        }
        catch (Exception ex)
        {
            NamedPipeResponseError(string.Format("Exception calculating the file details of {0}: {1}", filePath, ex.Message));
        }
    }
}

/// <summary>
/// Tests the conditions of a process hierarchy rule against one file.
/// </summary>
public sealed class ExecutableFileMatchMethodTestLogic
{
    private readonly GeneralFileMatchInfo fileMatchInfo;

    public ExecutableFileMatchMethodTestLogic(GeneralFileMatchInfo matchInfo)
    {
        fileMatchInfo = matchInfo;
    }

    /// <summary>
    /// True when the condition matches the file (MatchFile gives 0).
    /// </summary>
    public bool ExecutableFileMatchLogicTest(GeneralConditionBase condition)
    {
        return condition.MatchFile(fileMatchInfo) == 0;
    }
}
