using Xamarin.Forms;

using Xamarin.Forms.Xaml;

using System.CodeDom.Compiler;



namespace EvleVik.Resources.Styles

{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class LabelStyles : ResourceDictionary

    {

        /// <summary>
        /// Loads the merged colour and font dictionaries before the styles that reference them.
        /// </summary>
        public LabelStyles()

        {

            InitializeComponent();

        }

    }

}
