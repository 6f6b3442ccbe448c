// Stand-in for UnityEngine's AndroidJavaClass/AndroidJavaObject: there is no Java VM, so each call is logged and does nothing.
using System;

namespace UnityEngine
{
    public sealed class AndroidJavaObject : IDisposable
    {
        public void Dispose() { }
    }

    public sealed class AndroidJavaClass : IDisposable
    {
        readonly string m_ClassName;
        public AndroidJavaClass(string className) { m_ClassName = className; }
        public void CallStatic(string methodName, params object[] args) => Record("CallStatic", methodName, args);
        /// <summary>
        /// This and GetStatic give the type's default (null, 0 or false) rather than a value from
        /// Java.
        /// </summary>
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            Record("CallStatic<" + typeof(ReturnType).Name + ">", methodName, args);
            return default;
        }
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Record("GetStatic<" + typeof(FieldType).Name + ">", fieldName, null);
            return default;
        }
        public void Dispose() { }

        void Record(string kind, string member, object[] args) =>
            Debug.Log("AndroidJavaClass " + m_ClassName + "." + kind + " " + member + "(" + (args == null ? "" : string.Join(", ", args)) + ")");
    }
}
