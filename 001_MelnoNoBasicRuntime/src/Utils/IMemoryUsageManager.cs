using System;

namespace MelnoNo.BasicRuntime.Utils
{
	/// <summary>
	/// Implementers free memory when the global memory mode changes.
	/// </summary>
	public interface IMemoryUsageManager
	{
		/// <summary>
		/// Both modes are passed so an implementer can tell whether memory is growing or shrinking,
		/// for example Medium to Tiny.
		/// </summary>
		void UseMemoryMode( MemoryUsageMode newmode, MemoryUsageMode oldmode );
		void ClearCaches();
		/// <summary>
		/// Keep releasing memory while freeMoreMemory returns true, and stop once it returns false.
		/// </summary>
		void UseLessMemory(Func<bool> freeMoreMemory);
		/// <summary>
		/// Decides the order in which managers are asked to free memory.
		/// </summary>
		int Priority { get; }
	}

    /// <summary>
    /// Describes the mode of memory usage.
    /// </summary>
    /// <remarks>if you want the manager to manage you can overwrite priority property 
    /// of IMemoryUsageManager, where you get a method called if mode change is needed</remarks>
	public enum MemoryUsageMode
	{
	/// <summary>
	/// no memory usage limit, use as much as needed
	/// </summary>
		NoLimit,
	/// <summary>
	/// use medium amount of memory
	/// </summary>
		Medium,
	/// <summary>
	/// use as list memory as possible
	/// </summary>
		Tiny,
	/// <summary>
	/// the name the model loader reads for NoLimit
	/// </summary>
		High = NoLimit,
	/// <summary>
	/// the name the panorama pictures read for Tiny
	/// </summary>
		Low = Tiny
	}
}
