/*
 * Callback shapes: no argument, one object, or a check on an object.
 */
namespace MTools.MCommon
{
	public delegate void StandardDelegate();
	
	public delegate void StandardDelegate_Object(object o);
	
	public delegate bool StandardDelegate_Check(object o);
}
