// Part of the plain DirectShow stand-in (stubs/DirectShowGraph.cs).
namespace DirectShowLib
{
    public partial class DsObject
    {
    }
}
