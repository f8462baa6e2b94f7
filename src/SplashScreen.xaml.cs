/*
 * Splash window whose code-behind loads its XAML and assigns a SplashScreenModel. That model adds
 * only a version key constant to the WindowModel base.
 */
using System.Windows;
using System.Windows.Controls;
using Bobasoft.Presentation.MVVM;

namespace ProcessDocumentor.Metro
{
	public class SplashScreenModel : WindowModel
	{
		public const string ValueVersion = "version";

		public SplashScreenModel()
		{
		}

		protected override void Initialize()
		{
			base.Initialize();
		}
	}

	/// <summary>
	/// Interaction logic for SplashScreen.xaml
	/// </summary>
	public partial class SplashScreen : WindowBase
	{

		public SplashScreen()
		{
			InitializeComponent();

			Model = new SplashScreenModel();
		}

	}
}
