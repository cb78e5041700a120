/*
 * Builds one list row for an external operation, with each part made by its own private factory
 * method and placed by the constructor. The grid has four Auto rows and four columns. A numbered
 * circle on the left spans every row. The account, date, note, supervisor and close-note texts sit
 * in column 1. The amount and currency amount sit in column 2, and a tappable delete image is at
 * the far right. Text, colors, visibility and the delete command all come from bindings on the
 * row's BindingContext.
 */
using PosSmartDevices.ValueConverters;
using Xamarin.Forms;
using PosSmartDevices.Utilities;
using PosSmartDevices.Controls;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class ExternalOperationViewCell : ViewCell
    {
        /// <summary>
        /// These are read once per cell from the shared resource dictionary, so every factory
        /// method below uses the same font and colors.
        /// </summary>
        private readonly Color _lightGray = ApplicationResourceDictionary.GrayBorder;
        private readonly Color _darkBlue = ApplicationResourceDictionary.DarkBlue;
        private readonly string _fontFamily = ApplicationResourceDictionary.DefaultFont;
        private readonly double _fontSize = ApplicationResourceDictionary.ListItemFontSize;

        public ExternalOperationViewCell()
        {
            var mainGrid = MainGrid();
            var circleLabelGrid = CircleLabelGrid();
            mainGrid.Children.Add(circleLabelGrid, 0, 0);
            // Spanning all four rows keeps the circle vertically centred against the whole block
            // of text beside it.
            Grid.SetRowSpan(circleLabelGrid, 4);

            var accountLabel = AccountLabel();
            mainGrid.Children.Add(accountLabel, 1, 0);

            var dateLabel = DateLabel();
            mainGrid.Children.Add(dateLabel, 1, 1);

            var noteLabel = NoteLabel();
            mainGrid.Children.Add(noteLabel, 1, 2);
            // The note spans columns 1 and 2, so wrapped text can use the star-sized width as well
            // as the auto column.
            Grid.SetColumnSpan(noteLabel, 2);

            var supervisorLabel = SupervisorLabel();
            mainGrid.Children.Add(supervisorLabel, 1, 3);

            var amountLabel = AmountLabel();
            mainGrid.Children.Add(amountLabel, 2, 1);

            var currencyLabel = CurrencyLabel();
            mainGrid.Children.Add(currencyLabel, 2, 2);

            var closeNoteLabel = CloseNoteLabel();
            mainGrid.Children.Add(closeNoteLabel, 1, 3);
            // The close note spans columns 1 and 2 of row 3, so its end alignment pushes it toward
            // the right side of the text area.
            Grid.SetColumnSpan(closeNoteLabel, 2);

            var cancelOperation = CancelOperation();
            mainGrid.Children.Add(cancelOperation, 3, 0);
            // The delete image spans every row in the auto column 3, so it stays centred at the
            // row's right edge.
            Grid.SetRowSpan(cancelOperation, 4);

            // This uses the string path overload, so the binding keeps its default mode, and each
            // item can color its own row.
            mainGrid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            View = mainGrid;
        }

        private Grid MainGrid()
        {
            var mainGrid = new Grid
            {
                BackgroundColor = Color.White,
            };
            // All four rows are Auto, so the row height follows the content of its labels.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Only column 2 is star-sized, so it absorbs the spare width; columns 0, 1 and 3
            // shrink to their content.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});

            // With no row spacing or padding, any gaps come from the labels' own margins.
            mainGrid.RowSpacing = 0;
            mainGrid.Padding = 0;

            return mainGrid;
        }

        private Grid CircleLabelGrid()
        {
            Label circleLabel = new Label
            {
                TextColor = Color.White,
                FontSize = _fontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            circleLabel.SetBinding(Label.TextProperty, "NumberText", BindingMode.TwoWay);

            CircleView circle = new CircleView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 50,
                HeightRequest = 50,
                Radius = 15,
                Color = _darkBlue,
            };
            // On iOS the circle also gets an outline color and a background color.
            if (Device.RuntimePlatform == Device.iOS)
            {
                circle.OutlineColor = _lightGray;
                circle.BackgroundColor = _darkBlue;
            }

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 70,
                HeightRequest = 60,
                Margin = new Thickness(5, 0, 00, 0),
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // On UWP and iOS the single column fills the 70-wide host grid; elsewhere it is fixed
            // at 50, the circle's requested width.
            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.iOS)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            else
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            // The circle is added before the label in the same cell, so the white number is drawn
            // on top of it.
            grid.Children.Add(circle, 0, 0);
            grid.Children.Add(circleLabel, 0, 0);
            return grid;
        }

        private FancyImage CancelOperation()
        {
            FancyImage deleteImage = new FancyImage
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                WidthRequest = 24,
                HeightRequest = 24
            };
            // A tap runs the item's OnDeleteCommand, and the item also provides the image to show.
            deleteImage.SetBinding(FancyImage.TappedCommandProperty, "OnDeleteCommand");
            deleteImage.SetBinding(Image.SourceProperty,
               new Binding("DeleteItemImageSource", BindingMode.TwoWay));
            
            return deleteImage;
        }

        private Label SupervisorLabel()
        {
            Label supervisorLabel = new Label
            {
                FontFamily = _fontFamily,
                FontSize = _fontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Red
            };
            supervisorLabel.SetBinding(Label.TextProperty, "SupervisorText", BindingMode.TwoWay);
            return supervisorLabel;
        }

        private Label AccountLabel()
        {
            Label accountLabel = new Label
            {
                FontFamily = _fontFamily,
                FontSize = _fontSize,
                Margin = new Thickness(0, 10, 0, 0),
                LineBreakMode = LineBreakMode.NoWrap
            };
            // The account name gets its own color property, AccountTextColor, apart from the
            // TextColor shared by the date and note labels.
            accountLabel.SetBinding(Label.TextColorProperty, "AccountTextColor");
            accountLabel.SetBinding(Label.TextProperty, "AccountNameText", BindingMode.TwoWay);
            return accountLabel;
        }

        private Label DateLabel()
        {
            Label dateLabel = new Label
            {
                FontFamily = _fontFamily,
                FontSize = _fontSize,
                Margin = new Thickness(0, 5, 0, 0),
                LineBreakMode = LineBreakMode.NoWrap
            };
            dateLabel.SetBinding(Label.TextColorProperty, "TextColor");
            dateLabel.SetBinding(Label.TextProperty, "DateText");
            return dateLabel;
        }

        private Label NoteLabel()
        {
            Label noteLabel = new Label
            {
                FontFamily = _fontFamily,
                FontSize = _fontSize,
                LineBreakMode = LineBreakMode.WordWrap
            };
            noteLabel.SetBinding(Label.TextColorProperty, "TextColor");
            // The "({0})" format wraps the note in parentheses, so a value of Late shows as
            // (Late). Visibility is driven by Note through StringToBoolConverter, not by the
            // displayed RoundLocalizedNote.
            noteLabel.SetBinding(Label.TextProperty, "RoundLocalizedNote", BindingMode.Default, null, "({0})");
            noteLabel.SetBinding(Label.IsVisibleProperty, "Note", converter: new StringToBoolConverter());
            return noteLabel;

        }

        private Label CloseNoteLabel()
        {
            Label closeNoteLabel = new Label
            {
                FontFamily = _fontFamily,
                FontSize = _fontSize,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(2),
                LineBreakMode = LineBreakMode.NoWrap
            };
            closeNoteLabel.SetBinding(Label.TextColorProperty, "TextColor");
            // Visibility comes from GenerateState through StateToBoolConverter, and the text is
            // wrapped in parentheses in the same way as the note.
            closeNoteLabel.SetBinding(Label.IsVisibleProperty, "GenerateState", converter: new StateToBoolConverter());
            closeNoteLabel.SetBinding(Label.TextProperty, "GenerateStateNote", BindingMode.Default, null, "({0})");
            return closeNoteLabel;

        }

        private Label AmountLabel()
        {
            Label amountLabel = new Label
            {
                FontSize = _fontSize,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(2),
                LineBreakMode = LineBreakMode.NoWrap
            };
            // This binds FormattedText rather than Text, so AmountText supplies spans that carry
            // their own styling; that is why no font family is set on this label.
            amountLabel.SetBinding(Label.FormattedTextProperty, "AmountText", BindingMode.TwoWay);

            return amountLabel;

        }

        private Label CurrencyLabel()
        {
            Label currencyLabel = new Label
            {
                FontSize = _fontSize,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(2),
                LineBreakMode = LineBreakMode.NoWrap
            };
            // The currency amount is also bound as formatted text, so its styling comes from the
            // spans in CurrencyAmountText.
            currencyLabel.SetBinding(Label.FormattedTextProperty, "CurrencyAmountText", BindingMode.TwoWay);

            return currencyLabel;

        }
    }
}
