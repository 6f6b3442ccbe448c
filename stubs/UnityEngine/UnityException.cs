// Stand-in for UnityEngine's UnityException, the error the engine raises on a call it refuses.
using System;

namespace UnityEngine
{
    /// <summary>
    /// There is no message constructor here, unlike Unity's.
    /// </summary>
    public class UnityException : Exception { }
}
