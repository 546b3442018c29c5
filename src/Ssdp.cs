/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace CALVATO {
	/// <summary>
	/// Any method with no parameters and a void return can be assigned.
	/// </summary>
	public delegate void Delegate_SsdpFindOver();
}
