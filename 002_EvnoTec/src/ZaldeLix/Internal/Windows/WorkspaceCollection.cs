/*
 * Keeps an observable list of workspace entries for binding, and ties CurrentWorkspace and
 * IsEnabled to the WSCURRENT and CMDNAMES system variables. The constructor subscribes to both
 * variables' PropertyChanged events, and the handlers turn them into notifications for this
 * collection. Reading CurrentWorkspace looks up the current name among the items by text. Setting
 * it calls the engine's WscurrentCmd and stores nothing. AddAllItems rebuilds the list from a
 * collection of names and turns entries that match the separator pattern into separators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.Windows.Data;
using EvnoTec.Windows;

namespace EvnoTec.ZaldeLix.Internal.Windows
{
    public class WorkspaceCollection : ObservableCollection<RibbonItem>
    {
        private bool mbIsEnabled;

        public RibbonItem CurrentWorkspace
        {
            get { 
                // A missing variable or null value gives a null name, and an empty name also
                // yields no workspace.
                string curWsName = (string)Application.UIBindings.SystemVariables["WSCURRENT"]?.Value;
                if (String.IsNullOrEmpty(curWsName))
                {
                    return null;
                }
                return GetRibbonItem(curWsName);
            }
            set { 
                if (value != null && !String.IsNullOrEmpty(value.Text))
                {
                    // Nothing is stored here; the getter keeps reading WSCURRENT, whose change is
                    // turned into a notification by OnSysvarWSCurrentChanged.
                    RibbonUpdataEngine.Instance().WscurrentCmd(value.Text); 
                }
            }
        }

        private RibbonItem GetRibbonItem(string curWsName)
        {
            // Returns the first item whose Text equals the name, compared ordinally and with case.
            // Separators take part too, because their Text is their name.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Text == curWsName)
                {
                    return Items[i];
                }
            }
            return null;
        }

        public bool IsEnabled
        {
            get { return mbIsEnabled; }
        }

        public void OnSysvarWSCurrentChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("CurrentWorkspace"));
        }

        public void OnSysvarCmdNamesChanged(Object sender, PropertyChangedEventArgs e)
        {
            // The flag is true exactly when CMDNAMES is null, missing or empty, and IsEnabled is
            // raised only when the flag actually changes.
            bool bNewValue = String.IsNullOrEmpty((string)Application.UIBindings.SystemVariables["CMDNAMES"]?.Value);
            if (bNewValue != mbIsEnabled)
            {
                mbIsEnabled = bNewValue;
                OnPropertyChanged(new PropertyChangedEventArgs("IsEnabled"));
            }
        }

        public WorkspaceCollection()
        {
            Application.UIBindings.SystemVariables ["WSCURRENT"].PropertyChanged += OnSysvarWSCurrentChanged;
            Application.UIBindings.SystemVariables ["CMDNAMES"].PropertyChanged += OnSysvarCmdNamesChanged;
            // Starts enabled without reading CMDNAMES, so the flag follows the variable only after
            // its first change notification.
            mbIsEnabled = true;
        }

        public void AddAllItems(ICollection wsNames)
        {
            // Items is changed directly, which raises no events, so the Reset notifications are
            // raised by hand before and after the rebuild.
            Items.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            if (wsNames == null)
            {
                return;
            }

            // foreach casts each element to string, so an element of another type throws
            // InvalidCastException.
            foreach (string wsName in wsNames)
            {
                if (!String.IsNullOrEmpty(wsName))
                {
                    RibbonItem item = null;
                    // The pattern is unanchored and its digits are optional, so names containing
                    // "--SEPARATOR 3--" or "--SEPARATOR --" both become separators.
                    if (Regex.IsMatch(wsName, "--SEPARATOR [0-9]*--"))
                    {
                        item = new RibbonSeparator();
                    }
                    else
                    {
                        item = new RibbonItem();
                    }
                        
                    if (item != null)
                    {
                        item.Name = wsName;
                        item.Text = wsName;
                        Items.Add(item);
                    }
                }
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            // The lookup behind CurrentWorkspace can give a different item after the list is
            // replaced, even when WSCURRENT did not change.
            OnPropertyChanged(new PropertyChangedEventArgs("CurrentWorkspace"));
        }
    }
}
