/*
 * Builds the synchronization settings screen in code as a scrolling two-column grid. It shows
 * device and server info rows, a white panel of group and material checkboxes, more sync
 * checkboxes, a Synchronize button and a message. Shown values, enabled states and the command
 * come from bindings, and the static helpers size and place each view.
 */
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PosSmartDevices.Pages.SettingViews{

	public partial class SynchronizationSettingsView : Xamarin.Forms.ContentView{
		/// <summary>
		/// Assigned in InitializeComponent; each checkbox is enabled by a binding to a permission
		/// flag under SynchronizationOptions.
		/// </summary>
		private SfCheckBox SynchronizeGroups;
		private SfCheckBox SynchronizeNewMaterial;
		private SfCheckBox SynchronizeModifiedMaterial;
		private SfCheckBox SynchronizeMaterialImage;
		private SfCheckBox SynchronizeCustomers;
		private SfCheckBox SynchronizeAccounts;
		private SfCheckBox SynchronizeExchange;
		private SfCheckBox SynchronizeSpecialOffers;
		private SfCheckBox SynchronizePrint;

		/// <summary>
		/// BlockUserView is added last and spans 8 rows from row 3, so it covers rows 3 to 10 above
		/// the checkboxes, button and message.
		/// </summary>
		private void InitializeComponent(){
			var grid = new Grid{
				RowSpacing = 5,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = (Color)FindResource("grayBackground")
			};
			for (int row = 0; row < 11; row++) grid.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition{ Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition{ Width = GridLength.Star });

			var deviceRow = CreateInfoRow(0);
			deviceRow.Children.Add(CreateCaptionLabel("DeviceID"));
			deviceRow.Children.Add(CreateValueLabel("DeviceId"));
			grid.Children.Add(deviceRow);

			var serverRow = CreateInfoRow(1);
			serverRow.Children.Add(CreateCaptionLabel("Server"));
			serverRow.Children.Add(CreateValueLabel("ServerIP"));
			serverRow.Children.Add(CreateCaptionLabel("Port"));
			serverRow.Children.Add(CreateValueLabel("Port"));
			grid.Children.Add(serverRow);

			var spacer = new StackLayout{ HeightRequest = 10 };
			PlaceInGrid(spacer, 2);
			grid.Children.Add(spacer);

			var groupsPanel = new StackLayout{
				Spacing = 5,
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};
			PlaceInGrid(groupsPanel, 3);
			var groupsTitle = new Label{
				Text = Translate("SynchronizeGroupAndMaterialsTitle"),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Color.Black,
				Margin = new Thickness(7),
				VerticalTextAlignment = TextAlignment.Center,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			groupsPanel.Children.Add(groupsTitle);

			SynchronizeMaterialImage = CreateCheckBox(SynchronizeMaterialImageId, "SynchronizationOptions.IsGroupsPermitted");
			SynchronizeMaterialImage.StyleId = SynchronizeMaterialImageId;
			SynchronizeMaterialImage.Margin = new Thickness(20, 0, 0, 0);
			SynchronizeMaterialImage.SetBinding(ToggleButton.IsCheckedProperty, "SynchronizationOptions.IsMaterialImageChecked");
			groupsPanel.Children.Add(SynchronizeMaterialImage);

			SynchronizeNewMaterial = CreateCheckBox("SynchronizeNewMaterials", "SynchronizationOptions.IsGroupsPermitted");
			SynchronizeNewMaterial.StyleId = SynchronizeNewMaterialId;
			SynchronizeNewMaterial.Margin = new Thickness(20, 0, 0, 0);
			SynchronizeNewMaterial.SetBinding(ToggleButton.IsCheckedProperty, "SynchronizationOptions.SyncNewMaterials");
			groupsPanel.Children.Add(SynchronizeNewMaterial);

			SynchronizeModifiedMaterial = CreateCheckBox("SynchronizeModifiedMaterials", "SynchronizationOptions.IsGroupsPermitted");
			SynchronizeModifiedMaterial.StyleId = SynchronizeModifiedMaterialId;
			SynchronizeModifiedMaterial.Margin = new Thickness(20, 0, 0, 0);
			SynchronizeModifiedMaterial.SetBinding(ToggleButton.IsCheckedProperty, "SynchronizationOptions.SyncModifiedMaterials");
			groupsPanel.Children.Add(SynchronizeModifiedMaterial);

			SynchronizeGroups = CreateCheckBox("SynchronizeGroupAndMaterials", "SynchronizationOptions.IsGroupsPermitted");
			SynchronizeGroups.StyleId = SynchronizeGroupsId;
			SynchronizeGroups.Margin = new Thickness(20, 0, 0, 0);
			SynchronizeGroups.StateChanged += SynchronizeAccounts_StateChanged;
			groupsPanel.Children.Add(SynchronizeGroups);
			grid.Children.Add(groupsPanel);

			SynchronizeSpecialOffers = CreateCheckBox(SynchronizeSpecialOffersId, "SynchronizationOptions.IsSpecialOffersPermitted");
			SynchronizeSpecialOffers.StyleId = SynchronizeSpecialOffersId;
			PlaceInGrid(SynchronizeSpecialOffers, 4);
			SynchronizeSpecialOffers.StateChanged += SynchronizeAccounts_StateChanged;
			grid.Children.Add(SynchronizeSpecialOffers);

			SynchronizeCustomers = CreateCheckBox(SynchronizeCustomersId, "SynchronizationOptions.IsCustomersPermitted");
			SynchronizeCustomers.StyleId = SynchronizeCustomersId;
			PlaceInGrid(SynchronizeCustomers, 5);
			SynchronizeCustomers.StateChanged += SynchronizeAccounts_StateChanged;
			grid.Children.Add(SynchronizeCustomers);

			SynchronizeAccounts = CreateCheckBox(SynchronizeAccountsId, "SynchronizationOptions.IsAccountsPermitted");
			SynchronizeAccounts.StyleId = SynchronizeAccountsId;
			PlaceInGrid(SynchronizeAccounts, 6);
			SynchronizeAccounts.StateChanged += SynchronizeAccounts_StateChanged;
			grid.Children.Add(SynchronizeAccounts);

			SynchronizeExchange = CreateCheckBox("SynchronizeExchangeRates", "SynchronizationOptions.IsExchangePermitted");
			SynchronizeExchange.StyleId = SynchronizeExchangeId;
			PlaceInGrid(SynchronizeExchange, 7);
			SynchronizeExchange.StateChanged += SynchronizeAccounts_StateChanged;
			grid.Children.Add(SynchronizeExchange);

			SynchronizePrint = CreateCheckBox("PrintSettingsSync", "SynchronizationOptions.IsPrintPermitted");
			SynchronizePrint.StyleId = SynchronizePrintId;
			PlaceInGrid(SynchronizePrint, 8);
			SynchronizePrint.StateChanged += SynchronizeAccounts_StateChanged;
			grid.Children.Add(SynchronizePrint);

			var doneButton = new Button{
				Margin = new Thickness(1),
				Style = (Style)FindResource("doneButtonStyle"),
				Text = Translate("Synchronize"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50
			};
			PlaceInGrid(doneButton, 9);
			doneButton.SetBinding(VisualElement.IsEnabledProperty, "IsDoneEnabled");
			doneButton.SetBinding(Button.CommandProperty, "DoneCommand");
			grid.Children.Add(doneButton);

			var messageLabel = new Label{
				Margin = new Thickness(1),
				HeightRequest = 50,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Style = (Style)FindResource("mediumLabelStyle"),
				Text = Translate("SynchronizeMsg")
			};
			PlaceInGrid(messageLabel, 10);
			grid.Children.Add(messageLabel);

			var blockUserView = new BlockUserView{ Permission = PosSmartDevices.Enum.EmployeePermissionType.Syncronization };
			PlaceInGrid(blockUserView, 3);
			Grid.SetRowSpan(blockUserView, 8);
			grid.Children.Add(blockUserView);

			Content = new ScrollView{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = grid
			};
		}

		/// <summary>
		/// Calls the translation markup extension directly with a null service provider to get
		/// localized text.
		/// </summary>
		private static string Translate(string key){
			return (string)((IMarkupExtension)new TranslateExtension{ Text = key }).ProvideValue(null);
		}

		private static object FindResource(string key){
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Starts at column 0 and spans both star columns, so each placed view takes the full
		/// width.
		/// </summary>
		private static void PlaceInGrid(View view, int row){
			Grid.SetRow(view, row);
			Grid.SetColumn(view, 0);
			Grid.SetColumnSpan(view, 2);
		}

		private static StackLayout CreateInfoRow(int row){
			var stack = new StackLayout{
				Spacing = 0,
				HeightRequest = 60,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.White
			};
			PlaceInGrid(stack, row);
			return stack;
		}

		private static Label CreateCaptionLabel(string key){
			return new Label{
				Text = Translate(key),
				Margin = new Thickness(7),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
		}

		private static Label CreateValueLabel(string path){
			var label = new Label{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(7),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End
			};
			label.SetBinding(Label.TextProperty, path);
			return label;
		}

		private static SfCheckBox CreateCheckBox(string textKey, string enabledPath){
			var checkBox = new SfCheckBox{
				Text = Translate(textKey),
				Style = (Style)FindResource("syncFusionCheckboxTextStyle"),
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			checkBox.SetBinding(VisualElement.IsEnabledProperty, enabledPath);
			return checkBox;
		}
	}
}
