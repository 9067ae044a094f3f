using System.Collections;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// Compares the values of one property. A public nested class of the item type that
    /// implements it is used by <see cref="SortableBindingList{T}"/> when sorting by a property;
    /// the list sets PropertyName before comparing.
    /// </summary>
    public interface IPropertyComparer : IComparer
    {
        string PropertyName { get; set; }
    }
}
