// Stand-in for Office's Microsoft.Office.Core.MsoTriState (office.dll interop is not served).
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoTriStateMixed = -2,
    }
}
