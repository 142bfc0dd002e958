using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// Raw bytes as the server writes them: {"type": "Buffer", "data": [bytes]}.
    /// </summary>
    [Serializable]
    public struct Buffer
    {
    }
}
