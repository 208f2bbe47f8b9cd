// Stand-in for Managed DirectX (namespace Microsoft.DirectX.Direct3DX): the files import it but call nothing in it.
namespace Microsoft.DirectX.Direct3DX
{
    internal sealed class NamespaceMarker
    {
    }
}
