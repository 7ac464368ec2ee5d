/*
 * Maps one storage-bar segment to a brush. A multi-binding supplies the segment index, partition
 * mode, unlimited flag and full flag, and Convert unpacks them in that order and hands them to the
 * static GetStorageColor. That method picks a resource key from the mode and index and looks the
 * brush up. The conversion is one-way, and ConvertBack throws.
 */
using Welletec.Cloud.UI.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class MultiValueColorCodeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value is cast directly, so the binding order must be index, mode, unlimited,
            // full. A value of another type, such as an unset binding, throws
            // InvalidCastException.
            int index = (int)values[0];
            var colorPartitionType = (ColorPartitionMode)values[1];
            bool isUnlimitedStorage = (bool)values[2];
            bool isStorageFull = (bool)values[3];

            return GetStorageColor(index, colorPartitionType, isUnlimitedStorage, isStorageFull);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Single mode ignores the index and uses only the two flags, while the other modes ignore
        /// the flags and use only the index. For example, Multiple with index 3 yields
        /// StorageBarLightPink, and Triple with index 5 yields StorageBarGray.
        /// </summary>
        public static object GetStorageColor(int index, ColorPartitionMode colorPartitionType, bool isUnlimitedStorage, bool isStorageFull)
        {
            // A new element has no parent, so FindResource below searches past it into application
            // and theme resources, where every brush key used here must be defined.
            FrameworkElement fe = new FrameworkElement();

            // This key is kept only when the mode matches no case and falls to the default branch.
            string resourceKey = "StorageBarBlue";


            switch (colorPartitionType)
            {

                case ColorPartitionMode.Single:
                    {
                        // SINGLE COLOR: consumption of the single usage data
                        // Green for unlimited
                        // Blue for quota that has remaining free space
                        // Orange for full quota, or overages/bonus used up

                        if (isUnlimitedStorage)
                        {
                            // a single green color for unlimited plans
                            resourceKey = "Green";
                        }
                        else if (isStorageFull)
                        {
                            // Unlimited is checked first, so a plan flagged both unlimited and
                            // full still shows green.
                            resourceKey = "OrangeColor";
                        }
                        else
                        {
                            resourceKey = "CustomBlue";

                        }
                    }
                    break;
                case ColorPartitionMode.Double:
                    {
                        // DOUBLE COLOR: first section is base and other section is rest

                        if (index == 0)
                        {
                            resourceKey = "CustomBlue";
                        }
                        else
                        {
                            resourceKey = "StorageBarBlue";
                        }
                    }
                    break;
                case ColorPartitionMode.Triple:
                    {
                        // Index 0 is blue, 1 through 3 share green, and every other index,
                        // including a negative one, is gray.
                        if (index == 0)
                        {
                            //quota
                            resourceKey = "CustomBlue";
                        }
                        else if (index == 1 || index == 2 || index == 3)
                        {
                            resourceKey = "Green";
                        }
                        else
                        {
                            resourceKey = "StorageBarGray";
                        }
                    }
                    break;
                case ColorPartitionMode.Multiple:
                    {
                        if (index == 0)
                        {
                            //quota
                            resourceKey = "CustomBlue";
                        }
                        else if (index == 1)
                        {
                            //overages used
                            resourceKey = "StorageBarBlue";
                        }
                        else if (index == 2)
                        {
                            //bonus used
                            resourceKey = "StorageBarDarkPink";
                        }
                        else if (index == 3)
                        {
                            //dropbox bonus used
                            resourceKey = "StorageBarLightPink";
                        }
                        else if (index == 4)
                        {
                            //bonus hardware
                            resourceKey = "Green";
                        }
                        else if (index == 5)
                        {
                            //expired bonus
                            resourceKey = "StorageBarGray";
                        }
                        else
                        {
                            // Any index above 5, or a negative one, gets this key.
                            resourceKey = "DarkWhite";
                        }

                    }
                    break;
                default:
                    break;
            }

            // FindResource throws when the key is missing, and the as cast gives null if the
            // resource exists but is not a SolidColorBrush.
            return fe.FindResource(resourceKey) as SolidColorBrush;

        }
    }
}
