/*
 * Attribute tagging a class with a view type; one per class, inherited by subclasses.
 */
using System;
using Xamarin.Forms;

namespace CalvaVio
{	
	[AttributeUsage(AttributeTargets.Class, Inherited=true, AllowMultiple=false)]
	public class ViewModelAttribute : Attribute
	{
		public readonly Type ViewType;
		public ViewModelAttribute(Type viewType)
		{
			this.ViewType = viewType;
		}
	}		
}
