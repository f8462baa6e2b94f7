/*
 * An observable slide section whose Title and IsExpanded raise change notifications while Id is a
 * plain property; every section starts expanded.
 */
using System.Diagnostics;
using Bobasoft;

namespace ProcessDocumentor.Metro.Models
{
    [DebuggerDisplay("Id = {Id}, Title = {Title}")]
    public class SlideSectionModel : ObservableObject
    {
        private string _title;
        private bool _isExpanded;

        public SlideSectionModel()
        {
            IsExpanded = true;
        }

        public int Id { get; set; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        /// <summary>
        /// MemberwiseClone copies fields, so the clone starts with the same Id, title and expanded
        /// flag, and later changes to either object leave the other's values unchanged.
        /// </summary>
        public SlideSectionModel Clone()
        {
            return (SlideSectionModel) MemberwiseClone();
        }
    }
}
