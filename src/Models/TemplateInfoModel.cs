/*
 * Holds a template's id, name and preview string; each setter goes through SetProperty so bound
 * views see changes.
 */
using System;
using Bobasoft;

namespace ProcessDocumentor.Metro.Models
{
	public class TemplateInfoModel : ObservableObject
	{
		private Guid _id;
		private string _name;
		private string _preview;

		public Guid Id
		{
			get { return _id; }
			set { SetProperty(ref _id, value); }
		}

		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value); }
		}

		public string Preview
		{
			get { return _preview; }
			set { SetProperty(ref _preview, value); }
		}
	}
}
