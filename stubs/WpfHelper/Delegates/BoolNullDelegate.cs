// Stand-in: working replacement of the maker's MVVM helper library (WpfHelper), called members only.
namespace WpfHelper.Delegates
{
    /// <summary>
    /// Receives a dialog result.
    /// </summary>
    public delegate void BoolNullDelegate(bool? result);
}
