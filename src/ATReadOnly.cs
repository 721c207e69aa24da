/*
 * Two empty marker attributes, carrying no data, for tagging serialized fields.
 */
using UnityEngine;

namespace AT
{
	public class ATReadOnly : PropertyAttribute
	{
		public ATReadOnly()
		{	
		}
	}

	public class ATReadOnlyOnPlay : PropertyAttribute
	{
		public ATReadOnlyOnPlay()
		{	
		}
	}
}
