// Stand-in for Managed DirectX (see README).
namespace Microsoft.DirectX { }
namespace Microsoft.DirectX.Direct3D { }
namespace Microsoft.DirectX.Direct3DX { }
namespace Microsoft.DirectX.DirectInput { }
namespace Microsoft.DirectX.DirectSound { }
namespace Microsoft.DirectX.DirectPlay { }
