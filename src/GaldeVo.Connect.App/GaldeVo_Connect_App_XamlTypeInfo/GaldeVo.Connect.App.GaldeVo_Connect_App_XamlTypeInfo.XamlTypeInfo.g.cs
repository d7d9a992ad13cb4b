#pragma warning disable 1591

namespace GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];

            switch (typeIndex)
            {
            case 0:
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    xamlUserType.Activator = Activate_0_XamlControlsResources;
                    xamlUserType.StaticInitializer = StaticInitializer_0_XamlControlsResources;
                    xamlUserType.DictionaryAdd = MapAdd_0_XamlControlsResources;
                    xamlUserType.AddMemberName("UseCompactResources");
                    xamlType = xamlUserType;
                    break;
                }
            case 1:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 2:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 3:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 4: // Microsoft.UI.Xaml.Controls.NavigationView
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlUserType.Activator = Activate_4_NavigationView;
                    xamlUserType.StaticInitializer = StaticInitializer_4_NavigationView;
                    xamlUserType.AddMemberName("CompactPaneLength");
                    xamlUserType.AddMemberName("IsBackButtonVisible");
                    xamlUserType.AddMemberName("IsPaneOpen");
                    xamlUserType.AddMemberName("IsSettingsVisible");
                    xamlUserType.AddMemberName("OpenPaneLength");
                    xamlUserType.AddMemberName("PaneDisplayMode");
                    xamlUserType.AddMemberName("PaneHeader");
                    xamlUserType.AddMemberName("PaneFooter");
                    xamlUserType.AddMemberName("MenuItems");
                    xamlUserType.AddMemberName("AlwaysShowHeader");
                    xamlUserType.AddMemberName("AutoSuggestBox");
                    xamlUserType.AddMemberName("CompactModeThresholdWidth");
                    xamlUserType.AddMemberName("ContentOverlay");
                    xamlUserType.AddMemberName("DisplayMode");
                    xamlUserType.AddMemberName("ExpandedModeThresholdWidth");
                    xamlUserType.AddMemberName("FooterMenuItems");
                    xamlUserType.AddMemberName("FooterMenuItemsSource");
                    xamlUserType.AddMemberName("Header");
                    xamlUserType.AddMemberName("HeaderTemplate");
                    xamlUserType.AddMemberName("IsBackEnabled");
                    xamlUserType.AddMemberName("IsPaneToggleButtonVisible");
                    xamlUserType.AddMemberName("IsPaneVisible");
                    xamlUserType.AddMemberName("IsTitleBarAutoPaddingEnabled");
                    xamlUserType.AddMemberName("MenuItemContainerStyle");
                    xamlUserType.AddMemberName("MenuItemContainerStyleSelector");
                    xamlUserType.AddMemberName("MenuItemTemplate");
                    xamlUserType.AddMemberName("MenuItemTemplateSelector");
                    xamlUserType.AddMemberName("MenuItemsSource");
                    xamlUserType.AddMemberName("OverflowLabelMode");
                    xamlUserType.AddMemberName("PaneCustomContent");
                    xamlUserType.AddMemberName("PaneTitle");
                    xamlUserType.AddMemberName("PaneToggleButtonStyle");
                    xamlUserType.AddMemberName("SelectedItem");
                    xamlUserType.AddMemberName("SelectionFollowsFocus");
                    xamlUserType.AddMemberName("SettingsItem");
                    xamlUserType.AddMemberName("ShoulderNavigationEnabled");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlType = xamlUserType;
                }
                break;
            case 5:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 6:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 7: // Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_7_NavigationViewBackButtonVisible;
                    xamlUserType.AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                    xamlUserType.AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                    xamlUserType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                    xamlType = xamlUserType;
                }
                break;
            case 8: // System.Enum
                {    
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlUserType.StaticInitializer = StaticInitializer_8_Enum;
                    xamlType = xamlUserType;
                }
                break;
            case 9: // System.ValueType
                {    
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlUserType.StaticInitializer = StaticInitializer_9_ValueType;
                    xamlType = xamlUserType;
                }
                break;
            case 10: // Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_10_NavigationViewPaneDisplayMode;
                    xamlUserType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                    xamlUserType.AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                    xamlUserType.AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                    xamlUserType.AddEnumValue("LeftCompact", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                    xamlUserType.AddEnumValue("LeftMinimal", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                    xamlType = xamlUserType;
                }
                break;
            case 11:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 12:
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    xamlUserType.StaticInitializer = StaticInitializer_12_IList;
                    xamlUserType.CollectionAdd = VectorAdd_12_IList;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 13:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 14: // Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_14_NavigationViewDisplayMode;
                    xamlUserType.AddEnumValue("Minimal", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                    xamlUserType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                    xamlUserType.AddEnumValue("Expanded", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                    xamlType = xamlUserType;
                }
                break;
            case 15:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 16:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 17:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 18:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 19: // Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_19_NavigationViewOverflowLabelMode;
                    xamlUserType.AddEnumValue("MoreLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                    xamlUserType.AddEnumValue("NoLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                    xamlType = xamlUserType;
                }
                break;
            case 20:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 21: // Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_21_NavigationViewSelectionFollowsFocus;
                    xamlUserType.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                    xamlUserType.AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                    xamlType = xamlUserType;
                }
                break;
            case 22: // Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_22_NavigationViewShoulderNavigationEnabled;
                    xamlUserType.AddEnumValue("WhenSelectionFollowsFocus", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                    xamlUserType.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                    xamlUserType.AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                    xamlType = xamlUserType;
                }
                break;
            case 23: // Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.StaticInitializer = StaticInitializer_23_NavigationViewTemplateSettings;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 24:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 25: // Microsoft.UI.Xaml.Controls.Expander
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlUserType.Activator = Activate_25_Expander;
                    xamlUserType.StaticInitializer = StaticInitializer_25_Expander;
                    xamlUserType.AddMemberName("Header");
                    xamlUserType.AddMemberName("ExpandDirection");
                    xamlUserType.AddMemberName("HeaderTemplate");
                    xamlUserType.AddMemberName("HeaderTemplateSelector");
                    xamlUserType.AddMemberName("IsExpanded");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlType = xamlUserType;
                }
                break;
            case 26: // Microsoft.UI.Xaml.Controls.ExpandDirection
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_26_ExpandDirection;
                    xamlUserType.AddEnumValue("Down", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Down);
                    xamlUserType.AddEnumValue("Up", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Up);
                    xamlType = xamlUserType;
                }
                break;
            case 27: // Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.StaticInitializer = StaticInitializer_27_ExpanderTemplateSettings;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 28: // Microsoft.UI.Xaml.Controls.NavigationViewItem
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    xamlUserType.Activator = Activate_28_NavigationViewItem;
                    xamlUserType.StaticInitializer = StaticInitializer_28_NavigationViewItem;
                    xamlUserType.AddMemberName("Icon");
                    xamlUserType.AddMemberName("CompactPaneLength");
                    xamlUserType.AddMemberName("HasUnrealizedChildren");
                    xamlUserType.AddMemberName("InfoBadge");
                    xamlUserType.AddMemberName("IsChildSelected");
                    xamlUserType.AddMemberName("IsExpanded");
                    xamlUserType.AddMemberName("MenuItems");
                    xamlUserType.AddMemberName("MenuItemsSource");
                    xamlUserType.AddMemberName("SelectsOnInvoked");
                    xamlType = xamlUserType;
                }
                break;
            case 29: // Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlUserType.StaticInitializer = StaticInitializer_29_NavigationViewItemBase;
                    xamlUserType.AddMemberName("IsSelected");
                    xamlType = xamlUserType;
                }
                break;
            case 30:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 31: // Microsoft.UI.Xaml.Controls.InfoBadge
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.StaticInitializer = StaticInitializer_31_InfoBadge;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 32:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 33: // Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    xamlUserType.Activator = Activate_33_NavigationViewItemSeparator;
                    xamlUserType.StaticInitializer = StaticInitializer_33_NavigationViewItemSeparator;
                    xamlType = xamlUserType;
                }
                break;
            case 34: // Microsoft.UI.Xaml.Controls.NavigationViewItemHeader
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    xamlUserType.Activator = Activate_34_NavigationViewItemHeader;
                    xamlUserType.StaticInitializer = StaticInitializer_34_NavigationViewItemHeader;
                    xamlType = xamlUserType;
                }
                break;
            case 35: // Microsoft.UI.Xaml.Controls.ImageIcon
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.IconElement"));
                    xamlUserType.Activator = Activate_35_ImageIcon;
                    xamlUserType.StaticInitializer = StaticInitializer_35_ImageIcon;
                    xamlUserType.AddMemberName("Source");
                    xamlType = xamlUserType;
                }
                break;
            case 36:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 37: // GaldeVo.Connect.App.MainWindow
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.Activator = Activate_37_MainWindow;
                    xamlUserType.StaticInitializer = StaticInitializer_37_MainWindow;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 38:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 39: // GaldeVo.Connect.App.HelpButton
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    xamlUserType.Activator = Activate_39_HelpButton;
                    xamlUserType.StaticInitializer = StaticInitializer_39_HelpButton;
                    xamlUserType.AddMemberName("HelpText");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 40:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 41: // GaldeVo.Connect.App.AgentStatusPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_41_AgentStatusPage;
                    xamlUserType.StaticInitializer = StaticInitializer_41_AgentStatusPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 42:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 43:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 44: // Microsoft.UI.Xaml.Controls.NumberBox
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.Activator = Activate_44_NumberBox;
                    xamlUserType.StaticInitializer = StaticInitializer_44_NumberBox;
                    xamlUserType.AddMemberName("Header");
                    xamlUserType.AddMemberName("Minimum");
                    xamlUserType.AddMemberName("Maximum");
                    xamlUserType.AddMemberName("Value");
                    xamlUserType.AddMemberName("AcceptsExpression");
                    xamlUserType.AddMemberName("Description");
                    xamlUserType.AddMemberName("HeaderTemplate");
                    xamlUserType.AddMemberName("IsWrapEnabled");
                    xamlUserType.AddMemberName("LargeChange");
                    xamlUserType.AddMemberName("NumberFormatter");
                    xamlUserType.AddMemberName("PlaceholderText");
                    xamlUserType.AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
                    xamlUserType.AddMemberName("SelectionFlyout");
                    xamlUserType.AddMemberName("SelectionHighlightColor");
                    xamlUserType.AddMemberName("SmallChange");
                    xamlUserType.AddMemberName("SpinButtonPlacementMode");
                    xamlUserType.AddMemberName("Text");
                    xamlUserType.AddMemberName("TextReadingOrder");
                    xamlUserType.AddMemberName("ValidationMode");
                    xamlType = xamlUserType;
                }
                break;
            case 45: // Windows.Globalization.NumberFormatting.INumberFormatter2
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    xamlUserType.StaticInitializer = StaticInitializer_45_INumberFormatter2;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 46:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 47:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 48: // Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_48_NumberBoxSpinButtonPlacementMode;
                    xamlUserType.AddEnumValue("Hidden", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Hidden);
                    xamlUserType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Compact);
                    xamlUserType.AddEnumValue("Inline", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline);
                    xamlType = xamlUserType;
                }
                break;
            case 49:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 50: // Microsoft.UI.Xaml.Controls.NumberBoxValidationMode
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_50_NumberBoxValidationMode;
                    xamlUserType.AddEnumValue("InvalidInputOverwritten", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.InvalidInputOverwritten);
                    xamlUserType.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.Disabled);
                    xamlType = xamlUserType;
                }
                break;
            case 51: // GaldeVo.Connect.App.ApprovalQueuePage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_51_ApprovalQueuePage;
                    xamlUserType.StaticInitializer = StaticInitializer_51_ApprovalQueuePage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 52: // GaldeVo.Connect.App.AuditLogPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_52_AuditLogPage;
                    xamlUserType.StaticInitializer = StaticInitializer_52_AuditLogPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 53: // Microsoft.UI.Xaml.Controls.InfoBar
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.Activator = Activate_53_InfoBar;
                    xamlUserType.StaticInitializer = StaticInitializer_53_InfoBar;
                    xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    xamlUserType.AddMemberName("Content");
                    xamlUserType.AddMemberName("IsOpen");
                    xamlUserType.AddMemberName("Severity");
                    xamlUserType.AddMemberName("Title");
                    xamlUserType.AddMemberName("Message");
                    xamlUserType.AddMemberName("ActionButton");
                    xamlUserType.AddMemberName("CloseButtonCommand");
                    xamlUserType.AddMemberName("CloseButtonCommandParameter");
                    xamlUserType.AddMemberName("CloseButtonStyle");
                    xamlUserType.AddMemberName("ContentTemplate");
                    xamlUserType.AddMemberName("IconSource");
                    xamlUserType.AddMemberName("IsClosable");
                    xamlUserType.AddMemberName("IsIconVisible");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlType = xamlUserType;
                }
                break;
            case 54: // Microsoft.UI.Xaml.Controls.InfoBarSeverity
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_54_InfoBarSeverity;
                    xamlUserType.AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                    xamlUserType.AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                    xamlUserType.AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                    xamlUserType.AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                    xamlType = xamlUserType;
                }
                break;
            case 55:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 56: // Microsoft.UI.Xaml.Input.ICommand
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    xamlUserType.StaticInitializer = StaticInitializer_56_ICommand;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 57:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 58: // Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.StaticInitializer = StaticInitializer_58_InfoBarTemplateSettings;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 59: // Microsoft.UI.Xaml.Controls.ItemsRepeater
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    xamlUserType.Activator = Activate_59_ItemsRepeater;
                    xamlUserType.StaticInitializer = StaticInitializer_59_ItemsRepeater;
                    xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    xamlUserType.AddMemberName("ItemTemplate");
                    xamlUserType.AddMemberName("ItemsSource");
                    xamlUserType.AddMemberName("Background");
                    xamlUserType.AddMemberName("HorizontalCacheLength");
                    xamlUserType.AddMemberName("ItemTransitionProvider");
                    xamlUserType.AddMemberName("ItemsSourceView");
                    xamlUserType.AddMemberName("Layout");
                    xamlUserType.AddMemberName("VerticalCacheLength");
                    xamlType = xamlUserType;
                }
                break;
            case 60:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 61:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 62: // Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlUserType.StaticInitializer = StaticInitializer_62_ItemCollectionTransitionProvider;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 63: // Microsoft.UI.Xaml.Controls.ItemsSourceView
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlUserType.StaticInitializer = StaticInitializer_63_ItemsSourceView;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 64: // Microsoft.UI.Xaml.Controls.Layout
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.StaticInitializer = StaticInitializer_64_Layout;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 65: // GaldeVo.Connect.App.BrowserValidatorWorkbenchPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_65_BrowserValidatorWorkbenchPage;
                    xamlUserType.StaticInitializer = StaticInitializer_65_BrowserValidatorWorkbenchPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 66: // GaldeVo.Connect.App.ChatControlPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_66_ChatControlPage;
                    xamlUserType.StaticInitializer = StaticInitializer_66_ChatControlPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 67: // Microsoft.UI.Xaml.Controls.ProgressRing
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.Activator = Activate_67_ProgressRing;
                    xamlUserType.StaticInitializer = StaticInitializer_67_ProgressRing;
                    xamlUserType.AddMemberName("IsActive");
                    xamlUserType.AddMemberName("IsIndeterminate");
                    xamlUserType.AddMemberName("Maximum");
                    xamlUserType.AddMemberName("Minimum");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlUserType.AddMemberName("Value");
                    xamlType = xamlUserType;
                }
                break;
            case 68: // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.StaticInitializer = StaticInitializer_68_ProgressRingTemplateSettings;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 69: // GaldeVo.Connect.App.ChatPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_69_ChatPage;
                    xamlUserType.StaticInitializer = StaticInitializer_69_ChatPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 70: // Microsoft.UI.Xaml.Controls.TabView
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.Activator = Activate_70_TabView;
                    xamlUserType.StaticInitializer = StaticInitializer_70_TabView;
                    xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.TabView.TabItems");
                    xamlUserType.AddMemberName("TabItems");
                    xamlUserType.AddMemberName("IsAddTabButtonVisible");
                    xamlUserType.AddMemberName("AddTabButtonCommand");
                    xamlUserType.AddMemberName("AddTabButtonCommandParameter");
                    xamlUserType.AddMemberName("AllowDropTabs");
                    xamlUserType.AddMemberName("CanDragTabs");
                    xamlUserType.AddMemberName("CanReorderTabs");
                    xamlUserType.AddMemberName("CanTearOutTabs");
                    xamlUserType.AddMemberName("CloseButtonOverlayMode");
                    xamlUserType.AddMemberName("SelectedIndex");
                    xamlUserType.AddMemberName("SelectedItem");
                    xamlUserType.AddMemberName("TabItemTemplate");
                    xamlUserType.AddMemberName("TabItemTemplateSelector");
                    xamlUserType.AddMemberName("TabItemsSource");
                    xamlUserType.AddMemberName("TabStripFooter");
                    xamlUserType.AddMemberName("TabStripFooterTemplate");
                    xamlUserType.AddMemberName("TabStripHeader");
                    xamlUserType.AddMemberName("TabStripHeaderTemplate");
                    xamlUserType.AddMemberName("TabWidthMode");
                    xamlType = xamlUserType;
                }
                break;
            case 71: // Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_71_TabViewCloseButtonOverlayMode;
                    xamlUserType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Auto);
                    xamlUserType.AddEnumValue("OnPointerOver", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.OnPointerOver);
                    xamlUserType.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Always);
                    xamlType = xamlUserType;
                }
                break;
            case 72:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 73: // Microsoft.UI.Xaml.Controls.TabViewWidthMode
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_73_TabViewWidthMode;
                    xamlUserType.AddEnumValue("Equal", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Equal);
                    xamlUserType.AddEnumValue("SizeToContent", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.SizeToContent);
                    xamlUserType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Compact);
                    xamlType = xamlUserType;
                }
                break;
            case 74: // Microsoft.UI.Xaml.Controls.TabViewItem
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem"));
                    xamlUserType.Activator = Activate_74_TabViewItem;
                    xamlUserType.StaticInitializer = StaticInitializer_74_TabViewItem;
                    xamlUserType.AddMemberName("Header");
                    xamlUserType.AddMemberName("IsClosable");
                    xamlUserType.AddMemberName("HeaderTemplate");
                    xamlUserType.AddMemberName("IconSource");
                    xamlUserType.AddMemberName("TabViewTemplateSettings");
                    xamlType = xamlUserType;
                }
                break;
            case 75:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 76: // Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.StaticInitializer = StaticInitializer_76_TabViewItemTemplateSettings;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 77: // Microsoft.UI.Xaml.Controls.ProgressBar
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                    xamlUserType.Activator = Activate_77_ProgressBar;
                    xamlUserType.StaticInitializer = StaticInitializer_77_ProgressBar;
                    xamlUserType.AddMemberName("IsIndeterminate");
                    xamlUserType.AddMemberName("ShowError");
                    xamlUserType.AddMemberName("ShowPaused");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlType = xamlUserType;
                }
                break;
            case 78:
                {    
                    xamlType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 79: // Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.StaticInitializer = StaticInitializer_79_ProgressBarTemplateSettings;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 80: // GaldeVo.Connect.App.DashboardPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_80_DashboardPage;
                    xamlUserType.StaticInitializer = StaticInitializer_80_DashboardPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 81: // GaldeVo.Connect.App.DesktopFeatureReviewPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_81_DesktopFeatureReviewPage;
                    xamlUserType.StaticInitializer = StaticInitializer_81_DesktopFeatureReviewPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 82: // GaldeVo.Connect.App.DeveloperGatewayGuidePage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_82_DeveloperGatewayGuidePage;
                    xamlUserType.StaticInitializer = StaticInitializer_82_DeveloperGatewayGuidePage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 83: // GaldeVo.Connect.App.DevicePairingPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_83_DevicePairingPage;
                    xamlUserType.StaticInitializer = StaticInitializer_83_DevicePairingPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 84: // GaldeVo.Connect.App.DiagnosticsPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_84_DiagnosticsPage;
                    xamlUserType.StaticInitializer = StaticInitializer_84_DiagnosticsPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 85: // GaldeVo.Connect.App.FilesPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_85_FilesPage;
                    xamlUserType.StaticInitializer = StaticInitializer_85_FilesPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 86: // GaldeVo.Connect.App.FirstLocalSessionWizardPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_86_FirstLocalSessionWizardPage;
                    xamlUserType.StaticInitializer = StaticInitializer_86_FirstLocalSessionWizardPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 87: // GaldeVo.Connect.App.FirstRunDemoPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_87_FirstRunDemoPage;
                    xamlUserType.StaticInitializer = StaticInitializer_87_FirstRunDemoPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 88: // GaldeVo.Connect.App.GgufSmokeTestPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_88_GgufSmokeTestPage;
                    xamlUserType.StaticInitializer = StaticInitializer_88_GgufSmokeTestPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 89: // GaldeVo.Connect.App.GovernancePage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_89_GovernancePage;
                    xamlUserType.StaticInitializer = StaticInitializer_89_GovernancePage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 90: // GaldeVo.Connect.App.HandoffReadinessPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_90_HandoffReadinessPage;
                    xamlUserType.StaticInitializer = StaticInitializer_90_HandoffReadinessPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 91: // GaldeVo.Connect.App.HumanAgentBriefPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_91_HumanAgentBriefPage;
                    xamlUserType.StaticInitializer = StaticInitializer_91_HumanAgentBriefPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 92: // GaldeVo.Connect.App.HumanAgentResponseInboxPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_92_HumanAgentResponseInboxPage;
                    xamlUserType.StaticInitializer = StaticInitializer_92_HumanAgentResponseInboxPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 93: // GaldeVo.Connect.App.HumanDecisionJournalPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_93_HumanDecisionJournalPage;
                    xamlUserType.StaticInitializer = StaticInitializer_93_HumanDecisionJournalPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 94: // GaldeVo.Connect.App.HumanEvidenceReviewPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_94_HumanEvidenceReviewPage;
                    xamlUserType.StaticInitializer = StaticInitializer_94_HumanEvidenceReviewPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 95: // GaldeVo.Connect.App.HumanExperienceGuidePage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_95_HumanExperienceGuidePage;
                    xamlUserType.StaticInitializer = StaticInitializer_95_HumanExperienceGuidePage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 96: // GaldeVo.Connect.App.HumanFixItPlannerPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_96_HumanFixItPlannerPage;
                    xamlUserType.StaticInitializer = StaticInitializer_96_HumanFixItPlannerPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 97: // GaldeVo.Connect.App.HumanLearningPathPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_97_HumanLearningPathPage;
                    xamlUserType.StaticInitializer = StaticInitializer_97_HumanLearningPathPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 98: // GaldeVo.Connect.App.HumanMemoryNavigatorPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_98_HumanMemoryNavigatorPage;
                    xamlUserType.StaticInitializer = StaticInitializer_98_HumanMemoryNavigatorPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 99: // GaldeVo.Connect.App.HumanOnboardingWizardPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_99_HumanOnboardingWizardPage;
                    xamlUserType.StaticInitializer = StaticInitializer_99_HumanOnboardingWizardPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 100: // GaldeVo.Connect.App.HumanOperatorRunbookPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_100_HumanOperatorRunbookPage;
                    xamlUserType.StaticInitializer = StaticInitializer_100_HumanOperatorRunbookPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 101: // GaldeVo.Connect.App.HumanPreFlightReviewPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_101_HumanPreFlightReviewPage;
                    xamlUserType.StaticInitializer = StaticInitializer_101_HumanPreFlightReviewPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 102: // GaldeVo.Connect.App.HumanSafeTaskChecklistPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_102_HumanSafeTaskChecklistPage;
                    xamlUserType.StaticInitializer = StaticInitializer_102_HumanSafeTaskChecklistPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 103: // GaldeVo.Connect.App.HumanSiteClarityPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_103_HumanSiteClarityPage;
                    xamlUserType.StaticInitializer = StaticInitializer_103_HumanSiteClarityPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 104: // GaldeVo.Connect.App.InstallerReadinessPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_104_InstallerReadinessPage;
                    xamlUserType.StaticInitializer = StaticInitializer_104_InstallerReadinessPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 105: // GaldeVo.Connect.App.LocalActionQueuePage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_105_LocalActionQueuePage;
                    xamlUserType.StaticInitializer = StaticInitializer_105_LocalActionQueuePage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 106: // GaldeVo.Connect.App.LocalActionRehearsalPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_106_LocalActionRehearsalPage;
                    xamlUserType.StaticInitializer = StaticInitializer_106_LocalActionRehearsalPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 107: // Microsoft.UI.Xaml.Controls.WebView2
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    xamlUserType.Activator = Activate_107_WebView2;
                    xamlUserType.StaticInitializer = StaticInitializer_107_WebView2;
                    xamlUserType.AddMemberName("CanGoBack");
                    xamlUserType.AddMemberName("CanGoForward");
                    xamlUserType.AddMemberName("CoreWebView2");
                    xamlUserType.AddMemberName("DefaultBackgroundColor");
                    xamlUserType.AddMemberName("Source");
                    xamlType = xamlUserType;
                }
                break;
            case 108: // Microsoft.Web.WebView2.Core.CoreWebView2
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlUserType.StaticInitializer = StaticInitializer_108_CoreWebView2;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 109: // Windows.UI.Color
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlUserType.StaticInitializer = StaticInitializer_109_Color;
                    xamlUserType.AddMemberName("A");
                    xamlUserType.AddMemberName("R");
                    xamlUserType.AddMemberName("G");
                    xamlUserType.AddMemberName("B");
                    xamlType = xamlUserType;
                }
                break;
            case 110: // System.Uri
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlUserType.StaticInitializer = StaticInitializer_110_Uri;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 111: // GaldeVo.Connect.App.MemoryPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_111_MemoryPage;
                    xamlUserType.StaticInitializer = StaticInitializer_111_MemoryPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 112: // GaldeVo.Connect.App.ModelsPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_112_ModelsPage;
                    xamlUserType.StaticInitializer = StaticInitializer_112_ModelsPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 113: // GaldeVo.Connect.App.OnboardingPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_113_OnboardingPage;
                    xamlUserType.StaticInitializer = StaticInitializer_113_OnboardingPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 114: // GaldeVo.Connect.App.PermissionsPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_114_PermissionsPage;
                    xamlUserType.StaticInitializer = StaticInitializer_114_PermissionsPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 115: // GaldeVo.Connect.App.RealDesktopFeatureReviewPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_115_RealDesktopFeatureReviewPage;
                    xamlUserType.StaticInitializer = StaticInitializer_115_RealDesktopFeatureReviewPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 116: // GaldeVo.Connect.App.ReceiptTimelineReviewPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_116_ReceiptTimelineReviewPage;
                    xamlUserType.StaticInitializer = StaticInitializer_116_ReceiptTimelineReviewPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 117: // GaldeVo.Connect.App.ReleaseEvidenceCenterPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_117_ReleaseEvidenceCenterPage;
                    xamlUserType.StaticInitializer = StaticInitializer_117_ReleaseEvidenceCenterPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 118: // GaldeVo.Connect.App.ReviewCenterPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_118_ReviewCenterPage;
                    xamlUserType.StaticInitializer = StaticInitializer_118_ReviewCenterPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 119: // GaldeVo.Connect.App.ReviewExportPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_119_ReviewExportPage;
                    xamlUserType.StaticInitializer = StaticInitializer_119_ReviewExportPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 120: // GaldeVo.Connect.App.RuntimePage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_120_RuntimePage;
                    xamlUserType.StaticInitializer = StaticInitializer_120_RuntimePage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 121: // GaldeVo.Connect.App.ScenarioLabPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_121_ScenarioLabPage;
                    xamlUserType.StaticInitializer = StaticInitializer_121_ScenarioLabPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 122: // GaldeVo.Connect.App.SettingsPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_122_SettingsPage;
                    xamlUserType.StaticInitializer = StaticInitializer_122_SettingsPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 123: // GaldeVo.Connect.App.SolveliaTalismanClientPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_123_SolveliaTalismanClientPage;
                    xamlUserType.StaticInitializer = StaticInitializer_123_SolveliaTalismanClientPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 124: // GaldeVo.Connect.App.UxSmokeTestPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_124_UxSmokeTestPage;
                    xamlUserType.StaticInitializer = StaticInitializer_124_UxSmokeTestPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 125: // GaldeVo.Connect.App.WindowsBuildRemediationPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_125_WindowsBuildRemediationPage;
                    xamlUserType.StaticInitializer = StaticInitializer_125_WindowsBuildRemediationPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 126: // GaldeVo.Connect.App.WindowsValidationPage
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlUserType.Activator = Activate_126_WindowsValidationPage;
                    xamlUserType.StaticInitializer = StaticInitializer_126_WindowsValidationPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;
            case 127: // System.Byte
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlUserType.StaticInitializer = StaticInitializer_127_Byte;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            case 128: // Microsoft.UI.Xaml.Controls.TreeViewNode
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.Activator = Activate_128_TreeViewNode;
                    xamlUserType.StaticInitializer = StaticInitializer_128_TreeViewNode;
                    xamlUserType.AddMemberName("Children");
                    xamlUserType.AddMemberName("Content");
                    xamlUserType.AddMemberName("Depth");
                    xamlUserType.AddMemberName("HasChildren");
                    xamlUserType.AddMemberName("HasUnrealizedChildren");
                    xamlUserType.AddMemberName("IsExpanded");
                    xamlUserType.AddMemberName("Parent");
                    xamlUserType.SetIsBindable();
                    xamlType = xamlUserType;
                }
                break;
            case 129:
                {
                    var xamlUserType = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    xamlUserType.StaticInitializer = StaticInitializer_129_IList;
                    xamlUserType.CollectionAdd = VectorAdd_129_IList;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;
            }
            return xamlType;
        }
    }
}

#pragma warning restore 1591
