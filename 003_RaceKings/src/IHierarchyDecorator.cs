// Marks a component that labels its GameObject in the editor's hierarchy window.
public interface IHierarchyDecorator
{
}
