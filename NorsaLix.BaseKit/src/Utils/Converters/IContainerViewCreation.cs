/*
 * Registers a ViewContainer subtype for a ContainerType value; the generic parameter must derive
 * from ViewContainer.
 */
using NorsaLix.BaseKit.DTOs;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Converters
{
    public interface IContainerViewCreation
    {
        void AddContainer<Container>(BaseKit.Elements.ContainerType container) where Container : BaseKit.Elements.ViewContainer;
    }
}
