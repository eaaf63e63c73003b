using System;
using System.Windows.Forms;
using BrareTro.Ui;

namespace BrareTro.Engineering
{
    /// <summary>One calculator the engineering section offers: its name, what it does, and its panel.</summary>
    public interface IEngineeringTool
    {
        string Title { get; }

        string Description { get; }

        /// <summary>A new panel holding the calculator.</summary>
        UserControl CreatePanel();
    }

    /// <summary>A calculator given by its English texts and a factory for its panel.</summary>
    public sealed class EngineeringTool : IEngineeringTool
    {
        private readonly string _title;
        private readonly string _description;
        private readonly Func<UserControl> _createPanel;

        public EngineeringTool(string title, string description, Func<UserControl> createPanel)
        {
            if (createPanel == null) throw new ArgumentNullException("createPanel");
            _title = title ?? string.Empty;
            _description = description ?? string.Empty;
            _createPanel = createPanel;
        }

        public string Title
        {
            get { return UiLanguage.T(_title); }
        }

        public string Description
        {
            get { return UiLanguage.T(_description); }
        }

        public UserControl CreatePanel()
        {
            return _createPanel();
        }
    }
}
