namespace MireVio.Demos.TechRetailInStore.UI
{
    /// <summary>
    /// Base of the bindable UI components; nothing is called through it, so it declares no members.
    /// </summary>
    public interface IBindableObject
    {
    }
}
