/*
 * Fills an OfficeInfoForm from an OfficeAppInfo: each combo box receives every value of its enum,
 * and the path box receives the install path. A null appInfo leaves nothing to select, so each
 * combo box falls back to its first item and the path text is set to null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using UiPath.Integration.OfficeExtensions.OfficeRepair;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal static class ControlHelpers
    {
        public static void InitializeForm(OfficeAppInfo appInfo, OfficeInfoForm infoForm)
        {
            PopulateComboBoxWithEnumValues(infoForm.Version, appInfo?.Version);
            PopulateComboBoxWithEnumValues(infoForm.Bitness, appInfo?.Bitness);
            infoForm.PathTextBox.Text = appInfo?.InstallPath;
        }

        internal static void PopulateComboBoxWithEnumValues<T>(ComboBox comboBox, T? selectedValue)
            where T : struct, Enum
        {
            var allowedValues = new List<T>((T[])Enum.GetValues(typeof(T)));
            PopulateComboBoxWithEnumValues(comboBox, allowedValues, selectedValue);
        }

        /// <summary>
        /// Items show the enum's description and keep the value in Tag. They are appended, so a
        /// second call duplicates them. A selected value missing from allowedValues leaves no item
        /// selected, because the index fallback runs only when selectedValue is null.
        /// </summary>
        internal static void PopulateComboBoxWithEnumValues<T>(ComboBox comboBox, IEnumerable<T> allowedValues, T? selectedValue)
            where T : struct, Enum
        {
            foreach (var enumValue in allowedValues)
            {
                var item = new ComboBoxItem
                {
                    Content = enumValue.GetDescription(),
                    Tag = enumValue
                };

                comboBox.Items.Add(item);

                if (selectedValue.HasValue && enumValue.Equals(selectedValue))
                {
                    item.IsSelected = true;
                }
            }
            
            if(!selectedValue.HasValue)
            {
                comboBox.SelectedIndex = 0;
            }
        }
    }
}
