namespace Core.TourModules.ActionModule
{
    // Кнопка всплывающего окна действия
    public interface IButtonActionPopup
    {
    }
}
