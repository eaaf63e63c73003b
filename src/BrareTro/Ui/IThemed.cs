namespace BrareTro.Ui
{
    // A control that restyles itself from Theme.Palette. Theme.Apply calls OnThemeChanged.
    public interface IThemed
    {
        void OnThemeChanged();
    }
}
