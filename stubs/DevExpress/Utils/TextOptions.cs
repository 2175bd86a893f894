// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
namespace DevExpress.Utils
{
    /// <summary>Text layout of an appearance; the owning control applies it when it changes.</summary>
    public class TextOptions
    {
        private readonly AppearanceObject _owner;
        private HorzAlignment _hAlignment;
        private VertAlignment _vAlignment;
        private WordWrap _wordWrap;

        public TextOptions(AppearanceObject owner) { _owner = owner; }

        public HorzAlignment HAlignment { get { return _hAlignment; } set { _hAlignment = value; _owner.OnChanged(); } }
        public VertAlignment VAlignment { get { return _vAlignment; } set { _vAlignment = value; _owner.OnChanged(); } }
        public WordWrap WordWrap { get { return _wordWrap; } set { _wordWrap = value; _owner.OnChanged(); } }
    }
}
