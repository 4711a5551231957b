/*
 * Declares two attributes: one that carries no data, and one that stores a required Type.
 */
using System;

namespace Framework.States
{
	public class AllowNullAttribute : Attribute
	{
		public AllowNullAttribute() { }
	}

	public class TypeAttribute : Attribute
	{
		public Type type;

		public TypeAttribute(Type mustHaveType)
		{
			type = mustHaveType;
		}
	}
}
