// Stand-in for Xamarin.Forms.Maps Map: a map view that keeps its pins and the region it shows.
// Pins are added directly to Pins, or made from ItemsSource with ItemTemplate (one pin per item,
// the item as its binding context). The phone stand-in draws no tiles.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class Map : View
    {
        private readonly List<Pin> _itemPins = new List<Pin>();
        private IEnumerable _itemsSource;
        private DataTemplate _itemTemplate;

        public MapType MapType { get; set; }

        public bool HasZoomEnabled { get; set; } = true;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        // The region last moved to; null until MoveToRegion is called.
        public MapSpan VisibleRegion { get; private set; }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                CreateItemPins();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => _itemTemplate;
            set
            {
                _itemTemplate = value;
                CreateItemPins();
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }

        // Replaces the pins made from the previous items with one pin per item of ItemsSource.
        private void CreateItemPins()
        {
            foreach (var pin in _itemPins)
            {
                Pins.Remove(pin);
            }
            _itemPins.Clear();
            if (_itemsSource == null || _itemTemplate == null)
            {
                return;
            }
            foreach (var item in _itemsSource)
            {
                var pin = (Pin)_itemTemplate.CreateContent();
                pin.BindingContext = item;
                _itemPins.Add(pin);
                Pins.Add(pin);
            }
        }
    }
}
