/*
 * Turns a scanned code into the onboarding panel or panels it calls for. The three-argument
 * constructor keys the panels 0, 1 and 2. GetView returns a panel's current view by that key.
 * GetProcessScannerResultView parses a scan, fills panel 1, panel 2 or both, reports which case it
 * took through Callback, and returns the view to show. With the parameterless constructor the map
 * stays empty and Callback stays null, so both methods throw until panels exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Views.OnBoarding.Controls;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class LayoutSwitcher
    {
        private Dictionary<int, LayoutFeeder<DeviceRecord>> _panels;

        public LayoutSwitcher()
        {
            _panels = new Dictionary<int, LayoutFeeder<DeviceRecord>>();
        }

        /// <summary>
        /// The keys are fixed, and GetProcessScannerResultView relies on keys 1 (gateway) and 2
        /// (maindevice).
        /// </summary>
        public LayoutSwitcher(LayoutFeeder<DeviceRecord> selectionView, LayoutFeeder<DeviceRecord> gateway, LayoutFeeder<DeviceRecord> maindevice, Func<int,int> callback)
        {
            _panels = new Dictionary<int, LayoutFeeder<DeviceRecord>>();
            _panels.Add(0, selectionView);
            _panels.Add(1, gateway);
            _panels.Add(2, maindevice);
            Callback = callback;
        }

        public Func<int, int> Callback
        {
            get => callback;
            set => callback = value;
        }

        private Func<int,int> callback;

        /// <summary>
        /// Throws KeyNotFoundException for any index the constructor did not add.
        /// </summary>
        public View GetView(int index)
        {
            return _panels[index].Current; 
        }

        public View GetProcessScannerResultView( string result, char separator)
        {
            var items = result.Split(separator);
            // Each non-empty piece is keyed by its first character, with the rest as its value.
            // For "1abc;2def;3pw" and ';' this gives '1'→"abc", '2'→"def", '3'→"pw". A repeated
            // leading character makes Add throw ArgumentException.
            var dict = new Dictionary<char, string>();
            foreach (var item in items)
            {
                if (item.Count() > 0)
                    dict.Add(item[0], item.Substring(1));
            }

            // All five fields present: both panels are filled, stacked and reported as case 3.
            // This test must come before the narrower ones below, which it contains.
            if (dict.Keys.Contains('1') && dict.Keys.Contains('2') && dict.Keys.Contains('3') && dict.Keys.Contains('4') && dict.Keys.Contains('5'))
            {
                // ID joins fields 1 and 2, so the example above gives ID "abcdef" and SensorName
                // "abc".
                _panels[1].Record = new DeviceRecord
                {
                    ID = dict['1'] + (dict.Keys.Contains('2') ? dict['2'] : string.Empty),
                    SensorName = dict['1']
                };
                _panels[1].PutData(new Dictionary<string,string>
                {
                    {"InitPageSsid", dict['1'] + (dict.Keys.Contains('2') ? dict['2'] : string.Empty)},
                    {"pwd", dict.Keys.Contains('3') ? dict['3'] : string.Empty}
                });
                _panels[2].Record = new DeviceRecord
                {
                    ID = dict['4'] +  (dict.Keys.Contains('5') ? dict['5'] : string.Empty),
                    SensorName = dict['4']
                };
                _panels[2].PutData(new Dictionary<string,string>
                {
                    {"InitPageId", dict['4'] + (dict.Keys.Contains('5') ? dict['5'] : string.Empty)}
                });
                var stackLayout = new StackLayout();
                stackLayout.Children.Add(_panels[1].Current);
                stackLayout.Children.Add(_panels[2].Current);
                Callback(3);
                return stackLayout;
            }
            // Fields 1–3 without the full set: panel 1 alone, reported as case 1. Keys not checked
            // here are ignored.
            if (dict.Keys.Contains('1') && dict.Keys.Contains('2') && dict.Keys.Contains('3'))
            {

                _panels[1].Record = new DeviceRecord
                {
                    ID = dict['1'] + (dict.Keys.Contains('2') ? dict['2'] : string.Empty),
                    SensorName = dict['1']
                };
                _panels[1].PutData(new Dictionary<string,string>
                {
                    {"InitPageSsid", dict['1'] + (dict.Keys.Contains('2') ? dict['2'] : string.Empty)},
                    {"pwd", dict.Keys.Contains('3') ? dict['3'] : string.Empty }
                });
                Callback(1);
                return _panels[1].Current;
            }
            // Fields 4 and 5 without fields 1–3: panel 2 alone, reported as case 2.
            if (dict.Keys.Contains('4') && dict.Keys.Contains('5'))
            {
                _panels[2].Record = new DeviceRecord
                {
                    ID = dict['4'] + (dict.Keys.Contains('5') ? dict['5'] : string.Empty),
                    SensorName = dict['4']
                };
                _panels[2].PutData(new Dictionary<string,string>
                {
                    {"InitPageId", dict['4'] + (dict.Keys.Contains('5') ? dict['5'] : string.Empty)}
                });
                Callback(2);
                return _panels[2].Current;
            }
            // Reached when no combination matches, including an empty scan.
            throw new ScannerException();
        }
    }
}
