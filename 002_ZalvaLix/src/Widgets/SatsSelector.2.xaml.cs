using System;
using Xamarin.Forms;

namespace ZalvaLix.Widgets
{
    public partial class SatsSelector : ContentView
    {
        /// <summary>
        /// Each field holds one constellation button built in InitializeComponent, with its Clicked
        /// handler attached when it is created.
        /// </summary>
        private Button btn_gps, btn_glonass, btn_beidou, btn_galileo, btn_qzss, btn_sbas;

        /// <summary>
        /// Builds a 4-row, 12-column grid. Row 0 takes 40 of 85 star units and holds six buttons,
        /// each spanning a column pair. Rows 1–3 put a right-aligned band name in the even column
        /// beside a left-aligned bound value in the odd column.
        /// </summary>
        private void InitializeComponent()
        {
            var grid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
            for (int i = 0; i < 3; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Star) });
            }

            for (int i = 0; i < 6; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            }

            btn_gps = AddSystemButton(grid, "btn_gps", "GPS", "#196C8A", 0, btn_gpsClicked);
            btn_glonass = AddSystemButton(grid, "btn_glonass", "GLONASS", "#770429", 2, btn_glonassClicked);
            btn_beidou = AddSystemButton(grid, "btn_beidou", "BeiDou", "#A2611A", 4, btn_beidouClicked);
            btn_galileo = AddSystemButton(grid, "btn_galileo", "Galileo", "#421860", 6, btn_galileoClicked);
            btn_qzss = AddSystemButton(grid, "btn_qzss", "QZSS", "#107B7F", 8, btn_qzssClicked);
            btn_sbas = AddSystemButton(grid, "btn_sbas", "SBAS", "#A6A6A6", 10, btn_sbasClicked);

            // GPS
            AddBandLabel(grid, "L1 ", 1, 0);
            AddBandLabel(grid, "L2 ", 2, 0);
            AddBandLabel(grid, "L5 ", 3, 0);
            AddValueLabel(grid, "gpsl1", 1, 1);
            AddValueLabel(grid, "gpsl2", 2, 1);
            AddValueLabel(grid, "gpsl5", 3, 1);

            // GLONASS
            AddBandLabel(grid, "G1 ", 1, 2);
            AddBandLabel(grid, "G2 ", 2, 2);
            AddValueLabel(grid, "glonassg1", 1, 3);
            AddValueLabel(grid, "glonassg2", 2, 3);

            // BeiDou
            AddBandLabel(grid, "B1 ", 1, 4);
            AddBandLabel(grid, "B2 ", 2, 4);
            AddValueLabel(grid, "beidoub1", 1, 5);
            AddValueLabel(grid, "beidoub2", 2, 5);

            // Galileo
            AddBandLabel(grid, "E1 ", 1, 6);
            AddBandLabel(grid, "E5 ", 2, 6);
            AddBandLabel(grid, "E6 ", 3, 6);
            AddValueLabel(grid, "galileoe1", 1, 7);
            AddValueLabel(grid, "galileoe5", 2, 7);
            AddValueLabel(grid, "galileoe6", 3, 7);

            // QZSS
            AddBandLabel(grid, "QL1 ", 1, 8);
            AddBandLabel(grid, "QL2 ", 2, 8);
            AddValueLabel(grid, "qzssql1", 1, 9);
            AddValueLabel(grid, "qzssql2", 2, 9);

            // SBAS
            AddBandLabel(grid, "SL1 ", 1, 10);
            AddValueLabel(grid, "sbasl1", 1, 11);

            var stack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stack.Children.Add(grid);

            Content = stack;
        }

        private static Button AddSystemButton(Grid grid, string name, string text, string color, int column, EventHandler clicked)
        {
            var button = new Button
            {
                StyleId = name,
                CornerRadius = 0,
                BackgroundColor = Color.FromHex(color),
                TextColor = Color.White,
                Margin = new Thickness(0),
                FontSize = 10,
                FontAttributes = FontAttributes.None,
                Text = text
            };
            button.Clicked += clicked;

            // Spanning two columns lets a button that starts at even column 2k cover both its
            // system's band-name column (15 star) and value column (10 star).
            Grid.SetColumnSpan(button, 2);
            Grid.SetRowSpan(button, 1);
            Grid.SetRow(button, 0);
            Grid.SetColumn(button, column);
            grid.Children.Add(button);

            return button;
        }

        private static Label CreateLabel(int row, int column, TextAlignment alignment)
        {
            var label = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Margin = new Thickness(0),
                FontSize = 10,
                HorizontalTextAlignment = alignment,
                FontAttributes = FontAttributes.None
            };

            Grid.SetColumnSpan(label, 1);
            Grid.SetRowSpan(label, 1);
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);

            return label;
        }

        private static void AddBandLabel(Grid grid, string text, int row, int column)
        {
            // End alignment right-justifies the band name, and the trailing space in each name
            // keeps it apart from the value in the next column.
            var label = CreateLabel(row, column, TextAlignment.End);
            label.Text = text;
            grid.Children.Add(label);
        }

        private static void AddValueLabel(Grid grid, string path, int row, int column)
        {
            var label = CreateLabel(row, column, TextAlignment.Start);
            // The path is resolved against the BindingContext that the label inherits through this
            // view.
            label.SetBinding(Label.TextProperty, new Binding(path));
            grid.Children.Add(label);
        }
    }
}
