/*
 * Gives parts typed access to the component that owns them: CreateIncludedComponentPart calls
 * SetComponent right after it constructs each part.
 */
namespace torneTec.SystemDesk.ComponentFoundation
{
    internal interface IComponentPartBase
    {
        void SetComponent(ComponentBase comp);
    }

    public class ComponentPartBase<T> : IComponentPartBase
        where T : ComponentBase
    {
        T component;
        protected T Component { get { return component; } }
        void IComponentPartBase.SetComponent(ComponentBase comp)
        {
            // If the owner is not a T, the cast yields null and Component stays null.
            component = comp as T;
        }
    }
}
