using System.Runtime.InteropServices;

/// <summary>
/// The COM class interface of the policy helper: IPolicyHelper under the same Guid, created
/// through AppIdPolicyHelperClass.
/// </summary>
[ComImport, Guid("D500522D-465B-4C83-8008-00C4EC90A859"), CoClass(typeof(MainForm.AppIdPolicyHelperClass))]
public interface IAppIdPolicyBase : MainForm.IPolicyHelper
{
}
