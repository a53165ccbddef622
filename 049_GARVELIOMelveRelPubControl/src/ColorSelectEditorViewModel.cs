/*
 * Holds a colour choice for a bound view. Setting SelectedColor also rebuilds SelectedColorBrush
 * at full opacity, while InitDefaultColor sets only the brush and then informs DefaultColorChanged
 * subscribers. CurrentColor is stored and change-notified on its own.
 */
using ReactiveUI;
using System;
using Avalonia.Media;
using GARVELIO.MelveRel.Interface;



namespace GARVELIO.MelveRel.PubControl
{
    public class ColorSelectEditorViewModel : ViewModelBase
    {
        public Action<Color> DefaultColorChanged;

        Color _SelectedColor;

        Color _CurrentColor;

        SolidColorBrush _SelectedColorBrush;


        public ColorSelectEditorViewModel()
        {
            // Starts with an empty brush so bindings see a brush object before any colour is
            // chosen.
            _SelectedColorBrush= new SolidColorBrush();
        }

        public Color SelectedColor
        {
            get => _SelectedColor; set
            {
                 this.RaiseAndSetIfChanged(ref _SelectedColor, value);
                // Runs even when the colour is unchanged, so each set replaces the brush instance
                // and raises its change notice.
                this.SelectedColorBrush = new SolidColorBrush( value,1);
             }
        }

        public Color CurrentColor
        {
            get => _CurrentColor; set
            {
                 this.RaiseAndSetIfChanged (ref _CurrentColor, value);
                    
            }
        }

        public SolidColorBrush SelectedColorBrush
        {
            get => _SelectedColorBrush; set
            {
                this.RaiseAndSetIfChanged(ref _SelectedColorBrush, value);

            }
        }

        public void InitDefaultColor(Color color)
        {
            try
            {
                // Only the brush changes here, so SelectedColor keeps its earlier value and the
                // two can differ afterwards.
                this.SelectedColorBrush = new SolidColorBrush(color,1);
                DefaultColorChanged?.Invoke(color);
            }
            catch (Exception e)
            {

                // Errors are only written to the console, so callers never see a failure.
                Console.WriteLine("InitDefaultColor异常:" + e.Message);

            }


        }



    }
}
