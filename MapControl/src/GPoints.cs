using System;
using System.Collections.Generic;

namespace MapControl
{
	/// <summary>
	/// GPoints is collection of GPoint
	/// </summary>
	public class GPoints:System.Collections.CollectionBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public GPoints()
		{
		}
		/// <summary>
		/// Add a GPoint to the Collection
		/// </summary>
		/// <param name="currPoint">Current Point</param>
		public void Add(GPoint currPoint)
		{
			this.InnerList.Add(currPoint);
		}
		/// <summary>
		/// Removes a GPoint From the List
		/// </summary>
		/// <param name="currPoint"></param>
		public void Remove(GPoint currPoint)
		{
			// Removal is by reference, so an equal but different GPoint instance is not removed.
			this.InnerList.Remove(currPoint);
		}
		/// <summary>
		/// Remove a GPoint From the Collection
		/// </summary>
		/// <param name="index">Index</param>
		public void RemoveAt(int index)
		{
			this.InnerList.RemoveAt(index);
		}
		/// <summary>
		/// Insert a GPoint in the Collection
		/// </summary>
		/// <param name="index">Index</param>
		/// <param name="currPoint">Current Point</param>
		public void Insert(int index,GPoint currPoint)
		{
			this.InnerList.Insert(index,currPoint);
		}
	}
}
