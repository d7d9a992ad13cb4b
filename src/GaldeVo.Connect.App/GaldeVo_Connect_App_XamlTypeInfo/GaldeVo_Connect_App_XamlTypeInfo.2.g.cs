#pragma warning disable 1591

#pragma warning disable 1591

namespace GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember member = null;
            switch (longMemberName)
            {
            case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "UseCompactResources", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_0_XamlControlsResources_UseCompactResources;
            member.Setter = set_0_XamlControlsResources_UseCompactResources;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.CompactPaneLength":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CompactPaneLength", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_1_NavigationView_CompactPaneLength;
            member.Setter = set_1_NavigationView_CompactPaneLength;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackButtonVisible":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsBackButtonVisible", "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible");
            member.SetIsDependencyProperty();
            member.Getter = get_2_NavigationView_IsBackButtonVisible;
            member.Setter = set_2_NavigationView_IsBackButtonVisible;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneOpen":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsPaneOpen", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_3_NavigationView_IsPaneOpen;
            member.Setter = set_3_NavigationView_IsPaneOpen;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.IsSettingsVisible":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsSettingsVisible", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_4_NavigationView_IsSettingsVisible;
            member.Setter = set_4_NavigationView_IsSettingsVisible;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.OpenPaneLength":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "OpenPaneLength", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_5_NavigationView_OpenPaneLength;
            member.Setter = set_5_NavigationView_OpenPaneLength;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneDisplayMode":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "PaneDisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode");
            member.SetIsDependencyProperty();
            member.Getter = get_6_NavigationView_PaneDisplayMode;
            member.Setter = set_6_NavigationView_PaneDisplayMode;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneHeader":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "PaneHeader", "Microsoft.UI.Xaml.UIElement");
            member.SetIsDependencyProperty();
            member.Getter = get_7_NavigationView_PaneHeader;
            member.Setter = set_7_NavigationView_PaneHeader;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneFooter":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "PaneFooter", "Microsoft.UI.Xaml.UIElement");
            member.SetIsDependencyProperty();
            member.Getter = get_8_NavigationView_PaneFooter;
            member.Setter = set_8_NavigationView_PaneFooter;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItems":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
            member.SetIsDependencyProperty();
            member.Getter = get_9_NavigationView_MenuItems;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.AlwaysShowHeader":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "AlwaysShowHeader", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_10_NavigationView_AlwaysShowHeader;
            member.Setter = set_10_NavigationView_AlwaysShowHeader;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.AutoSuggestBox":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "AutoSuggestBox", "Microsoft.UI.Xaml.Controls.AutoSuggestBox");
            member.SetIsDependencyProperty();
            member.Getter = get_11_NavigationView_AutoSuggestBox;
            member.Setter = set_11_NavigationView_AutoSuggestBox;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.CompactModeThresholdWidth":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CompactModeThresholdWidth", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_12_NavigationView_CompactModeThresholdWidth;
            member.Setter = set_12_NavigationView_CompactModeThresholdWidth;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.ContentOverlay":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ContentOverlay", "Microsoft.UI.Xaml.UIElement");
            member.SetIsDependencyProperty();
            member.Getter = get_13_NavigationView_ContentOverlay;
            member.Setter = set_13_NavigationView_ContentOverlay;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.DisplayMode":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "DisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode");
            member.SetIsDependencyProperty();
            member.Getter = get_14_NavigationView_DisplayMode;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.ExpandedModeThresholdWidth":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ExpandedModeThresholdWidth", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_15_NavigationView_ExpandedModeThresholdWidth;
            member.Setter = set_15_NavigationView_ExpandedModeThresholdWidth;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItems":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "FooterMenuItems", "System.Collections.Generic.IList`1<Object>");
            member.SetIsDependencyProperty();
            member.Getter = get_16_NavigationView_FooterMenuItems;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItemsSource":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "FooterMenuItemsSource", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_17_NavigationView_FooterMenuItemsSource;
            member.Setter = set_17_NavigationView_FooterMenuItemsSource;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.Header":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Header", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_18_NavigationView_Header;
            member.Setter = set_18_NavigationView_Header;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.HeaderTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_19_NavigationView_HeaderTemplate;
            member.Setter = set_19_NavigationView_HeaderTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackEnabled":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsBackEnabled", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_20_NavigationView_IsBackEnabled;
            member.Setter = set_20_NavigationView_IsBackEnabled;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneToggleButtonVisible":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsPaneToggleButtonVisible", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_21_NavigationView_IsPaneToggleButtonVisible;
            member.Setter = set_21_NavigationView_IsPaneToggleButtonVisible;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneVisible":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsPaneVisible", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_22_NavigationView_IsPaneVisible;
            member.Setter = set_22_NavigationView_IsPaneVisible;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.IsTitleBarAutoPaddingEnabled":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsTitleBarAutoPaddingEnabled", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_23_NavigationView_IsTitleBarAutoPaddingEnabled;
            member.Setter = set_23_NavigationView_IsTitleBarAutoPaddingEnabled;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyle":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "MenuItemContainerStyle", "Microsoft.UI.Xaml.Style");
            member.SetIsDependencyProperty();
            member.Getter = get_24_NavigationView_MenuItemContainerStyle;
            member.Setter = set_24_NavigationView_MenuItemContainerStyle;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyleSelector":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "MenuItemContainerStyleSelector", "Microsoft.UI.Xaml.Controls.StyleSelector");
            member.SetIsDependencyProperty();
            member.Getter = get_25_NavigationView_MenuItemContainerStyleSelector;
            member.Setter = set_25_NavigationView_MenuItemContainerStyleSelector;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "MenuItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_26_NavigationView_MenuItemTemplate;
            member.Setter = set_26_NavigationView_MenuItemTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplateSelector":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "MenuItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
            member.SetIsDependencyProperty();
            member.Getter = get_27_NavigationView_MenuItemTemplateSelector;
            member.Setter = set_27_NavigationView_MenuItemTemplateSelector;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemsSource":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "MenuItemsSource", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_28_NavigationView_MenuItemsSource;
            member.Setter = set_28_NavigationView_MenuItemsSource;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.OverflowLabelMode":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "OverflowLabelMode", "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode");
            member.SetIsDependencyProperty();
            member.Getter = get_29_NavigationView_OverflowLabelMode;
            member.Setter = set_29_NavigationView_OverflowLabelMode;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneCustomContent":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "PaneCustomContent", "Microsoft.UI.Xaml.UIElement");
            member.SetIsDependencyProperty();
            member.Getter = get_30_NavigationView_PaneCustomContent;
            member.Setter = set_30_NavigationView_PaneCustomContent;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneTitle":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "PaneTitle", "String");
            member.SetIsDependencyProperty();
            member.Getter = get_31_NavigationView_PaneTitle;
            member.Setter = set_31_NavigationView_PaneTitle;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneToggleButtonStyle":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "PaneToggleButtonStyle", "Microsoft.UI.Xaml.Style");
            member.SetIsDependencyProperty();
            member.Getter = get_32_NavigationView_PaneToggleButtonStyle;
            member.Setter = set_32_NavigationView_PaneToggleButtonStyle;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.SelectedItem":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_33_NavigationView_SelectedItem;
            member.Setter = set_33_NavigationView_SelectedItem;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.SelectionFollowsFocus":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SelectionFollowsFocus", "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus");
            member.SetIsDependencyProperty();
            member.Getter = get_34_NavigationView_SelectionFollowsFocus;
            member.Setter = set_34_NavigationView_SelectionFollowsFocus;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.SettingsItem":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SettingsItem", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_35_NavigationView_SettingsItem;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.ShoulderNavigationEnabled":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ShoulderNavigationEnabled", "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled");
            member.SetIsDependencyProperty();
            member.Getter = get_36_NavigationView_ShoulderNavigationEnabled;
            member.Setter = set_36_NavigationView_ShoulderNavigationEnabled;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationView.TemplateSettings":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings");
            member.SetIsDependencyProperty();
            member.Getter = get_37_NavigationView_TemplateSettings;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.Expander.Header":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Header", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_38_Expander_Header;
            member.Setter = set_38_Expander_Header;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.Expander.ExpandDirection":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ExpandDirection", "Microsoft.UI.Xaml.Controls.ExpandDirection");
            member.SetIsDependencyProperty();
            member.Getter = get_39_Expander_ExpandDirection;
            member.Setter = set_39_Expander_ExpandDirection;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_40_Expander_HeaderTemplate;
            member.Setter = set_40_Expander_HeaderTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplateSelector":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HeaderTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
            member.SetIsDependencyProperty();
            member.Getter = get_41_Expander_HeaderTemplateSelector;
            member.Setter = set_41_Expander_HeaderTemplateSelector;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.Expander.IsExpanded":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_42_Expander_IsExpanded;
            member.Setter = set_42_Expander_IsExpanded;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.Expander.TemplateSettings":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings");
            member.Getter = get_43_Expander_TemplateSettings;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.Icon":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Icon", "Microsoft.UI.Xaml.Controls.IconElement");
            member.SetIsDependencyProperty();
            member.Getter = get_44_NavigationViewItem_Icon;
            member.Setter = set_44_NavigationViewItem_Icon;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.CompactPaneLength":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CompactPaneLength", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_45_NavigationViewItem_CompactPaneLength;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.HasUnrealizedChildren":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HasUnrealizedChildren", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_46_NavigationViewItem_HasUnrealizedChildren;
            member.Setter = set_46_NavigationViewItem_HasUnrealizedChildren;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.InfoBadge":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "InfoBadge", "Microsoft.UI.Xaml.Controls.InfoBadge");
            member.SetIsDependencyProperty();
            member.Getter = get_47_NavigationViewItem_InfoBadge;
            member.Setter = set_47_NavigationViewItem_InfoBadge;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsChildSelected":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsChildSelected", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_48_NavigationViewItem_IsChildSelected;
            member.Setter = set_48_NavigationViewItem_IsChildSelected;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsExpanded":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_49_NavigationViewItem_IsExpanded;
            member.Setter = set_49_NavigationViewItem_IsExpanded;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItems":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
            member.SetIsDependencyProperty();
            member.Getter = get_50_NavigationViewItem_MenuItems;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItemsSource":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "MenuItemsSource", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_51_NavigationViewItem_MenuItemsSource;
            member.Setter = set_51_NavigationViewItem_MenuItemsSource;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.SelectsOnInvoked":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SelectsOnInvoked", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_52_NavigationViewItem_SelectsOnInvoked;
            member.Setter = set_52_NavigationViewItem_SelectsOnInvoked;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NavigationViewItemBase.IsSelected":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsSelected", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_53_NavigationViewItemBase_IsSelected;
            member.Setter = set_53_NavigationViewItemBase_IsSelected;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ImageIcon.Source":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ImageIcon");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Source", "Microsoft.UI.Xaml.Media.ImageSource");
            member.SetIsDependencyProperty();
            member.Getter = get_54_ImageIcon_Source;
            member.Setter = set_54_ImageIcon_Source;
            }
            break;

            case "GaldeVo.Connect.App.Controls.HelpButton.HelpText":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("GaldeVo.Connect.App.Controls.HelpButton");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HelpText", "String");
            member.SetIsDependencyProperty();
            member.Getter = get_55_HelpButton_HelpText;
            member.Setter = set_55_HelpButton_HelpText;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.Header":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Header", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_56_NumberBox_Header;
            member.Setter = set_56_NumberBox_Header;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.Minimum":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Minimum", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_57_NumberBox_Minimum;
            member.Setter = set_57_NumberBox_Minimum;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.Maximum":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Maximum", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_58_NumberBox_Maximum;
            member.Setter = set_58_NumberBox_Maximum;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.Value":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Value", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_59_NumberBox_Value;
            member.Setter = set_59_NumberBox_Value;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.AcceptsExpression":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "AcceptsExpression", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_60_NumberBox_AcceptsExpression;
            member.Setter = set_60_NumberBox_AcceptsExpression;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.Description":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Description", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_61_NumberBox_Description;
            member.Setter = set_61_NumberBox_Description;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.HeaderTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_62_NumberBox_HeaderTemplate;
            member.Setter = set_62_NumberBox_HeaderTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.IsWrapEnabled":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsWrapEnabled", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_63_NumberBox_IsWrapEnabled;
            member.Setter = set_63_NumberBox_IsWrapEnabled;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.LargeChange":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "LargeChange", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_64_NumberBox_LargeChange;
            member.Setter = set_64_NumberBox_LargeChange;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.NumberFormatter":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "NumberFormatter", "Windows.Globalization.NumberFormatting.INumberFormatter2");
            member.SetIsDependencyProperty();
            member.Getter = get_65_NumberBox_NumberFormatter;
            member.Setter = set_65_NumberBox_NumberFormatter;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.PlaceholderText":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "PlaceholderText", "String");
            member.SetIsDependencyProperty();
            member.Getter = get_66_NumberBox_PlaceholderText;
            member.Setter = set_66_NumberBox_PlaceholderText;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.PreventKeyboardDisplayOnProgrammaticFocus":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "PreventKeyboardDisplayOnProgrammaticFocus", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_67_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
            member.Setter = set_67_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionFlyout":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SelectionFlyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
            member.SetIsDependencyProperty();
            member.Getter = get_68_NumberBox_SelectionFlyout;
            member.Setter = set_68_NumberBox_SelectionFlyout;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionHighlightColor":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SelectionHighlightColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
            member.SetIsDependencyProperty();
            member.Getter = get_69_NumberBox_SelectionHighlightColor;
            member.Setter = set_69_NumberBox_SelectionHighlightColor;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.SmallChange":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SmallChange", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_70_NumberBox_SmallChange;
            member.Setter = set_70_NumberBox_SmallChange;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.SpinButtonPlacementMode":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SpinButtonPlacementMode", "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode");
            member.SetIsDependencyProperty();
            member.Getter = get_71_NumberBox_SpinButtonPlacementMode;
            member.Setter = set_71_NumberBox_SpinButtonPlacementMode;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.Text":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Text", "String");
            member.SetIsDependencyProperty();
            member.Getter = get_72_NumberBox_Text;
            member.Setter = set_72_NumberBox_Text;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.TextReadingOrder":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TextReadingOrder", "Microsoft.UI.Xaml.TextReadingOrder");
            member.SetIsDependencyProperty();
            member.Getter = get_73_NumberBox_TextReadingOrder;
            member.Setter = set_73_NumberBox_TextReadingOrder;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.NumberBox.ValidationMode":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ValidationMode", "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode");
            member.SetIsDependencyProperty();
            member.Getter = get_74_NumberBox_ValidationMode;
            member.Setter = set_74_NumberBox_ValidationMode;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.Content":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Content", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_75_InfoBar_Content;
            member.Setter = set_75_InfoBar_Content;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.IsOpen":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsOpen", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_76_InfoBar_IsOpen;
            member.Setter = set_76_InfoBar_IsOpen;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.Severity":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Severity", "Microsoft.UI.Xaml.Controls.InfoBarSeverity");
            member.SetIsDependencyProperty();
            member.Getter = get_77_InfoBar_Severity;
            member.Setter = set_77_InfoBar_Severity;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.Title":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Title", "String");
            member.SetIsDependencyProperty();
            member.Getter = get_78_InfoBar_Title;
            member.Setter = set_78_InfoBar_Title;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.Message":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Message", "String");
            member.SetIsDependencyProperty();
            member.Getter = get_79_InfoBar_Message;
            member.Setter = set_79_InfoBar_Message;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.ActionButton":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ActionButton", "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase");
            member.SetIsDependencyProperty();
            member.Getter = get_80_InfoBar_ActionButton;
            member.Setter = set_80_InfoBar_ActionButton;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommand":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CloseButtonCommand", "System.Windows.Input.ICommand");
            member.SetIsDependencyProperty();
            member.Getter = get_81_InfoBar_CloseButtonCommand;
            member.Setter = set_81_InfoBar_CloseButtonCommand;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommandParameter":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CloseButtonCommandParameter", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_82_InfoBar_CloseButtonCommandParameter;
            member.Setter = set_82_InfoBar_CloseButtonCommandParameter;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonStyle":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CloseButtonStyle", "Microsoft.UI.Xaml.Style");
            member.SetIsDependencyProperty();
            member.Getter = get_83_InfoBar_CloseButtonStyle;
            member.Setter = set_83_InfoBar_CloseButtonStyle;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.ContentTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ContentTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_84_InfoBar_ContentTemplate;
            member.Setter = set_84_InfoBar_ContentTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.IconSource":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
            member.SetIsDependencyProperty();
            member.Getter = get_85_InfoBar_IconSource;
            member.Setter = set_85_InfoBar_IconSource;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.IsClosable":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsClosable", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_86_InfoBar_IsClosable;
            member.Setter = set_86_InfoBar_IsClosable;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.IsIconVisible":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsIconVisible", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_87_InfoBar_IsIconVisible;
            member.Setter = set_87_InfoBar_IsIconVisible;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.InfoBar.TemplateSettings":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings");
            member.SetIsDependencyProperty();
            member.Getter = get_88_InfoBar_TemplateSettings;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ItemTemplate", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_89_ItemsRepeater_ItemTemplate;
            member.Setter = set_89_ItemsRepeater_ItemTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSource":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ItemsSource", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_90_ItemsRepeater_ItemsSource;
            member.Setter = set_90_ItemsRepeater_ItemsSource;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Background":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Background", "Microsoft.UI.Xaml.Media.Brush");
            member.SetIsDependencyProperty();
            member.Getter = get_91_ItemsRepeater_Background;
            member.Setter = set_91_ItemsRepeater_Background;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.HorizontalCacheLength":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HorizontalCacheLength", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_92_ItemsRepeater_HorizontalCacheLength;
            member.Setter = set_92_ItemsRepeater_HorizontalCacheLength;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTransitionProvider":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ItemTransitionProvider", "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider");
            member.SetIsDependencyProperty();
            member.Getter = get_93_ItemsRepeater_ItemTransitionProvider;
            member.Setter = set_93_ItemsRepeater_ItemTransitionProvider;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSourceView":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ItemsSourceView", "Microsoft.UI.Xaml.Controls.ItemsSourceView");
            member.Getter = get_94_ItemsRepeater_ItemsSourceView;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Layout":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Layout", "Microsoft.UI.Xaml.Controls.Layout");
            member.SetIsDependencyProperty();
            member.Getter = get_95_ItemsRepeater_Layout;
            member.Setter = set_95_ItemsRepeater_Layout;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.VerticalCacheLength":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "VerticalCacheLength", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_96_ItemsRepeater_VerticalCacheLength;
            member.Setter = set_96_ItemsRepeater_VerticalCacheLength;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_97_ProgressRing_IsActive;
            member.Setter = set_97_ProgressRing_IsActive;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsIndeterminate", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_98_ProgressRing_IsIndeterminate;
            member.Setter = set_98_ProgressRing_IsIndeterminate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Maximum", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_99_ProgressRing_Maximum;
            member.Setter = set_99_ProgressRing_Maximum;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Minimum", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_100_ProgressRing_Minimum;
            member.Setter = set_100_ProgressRing_Minimum;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
            member.Getter = get_101_ProgressRing_TemplateSettings;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Value", "Double");
            member.SetIsDependencyProperty();
            member.Getter = get_102_ProgressRing_Value;
            member.Setter = set_102_ProgressRing_Value;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabItems":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabItems", "System.Collections.Generic.IList`1<Object>");
            member.SetIsDependencyProperty();
            member.Getter = get_103_TabView_TabItems;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.IsAddTabButtonVisible":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsAddTabButtonVisible", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_104_TabView_IsAddTabButtonVisible;
            member.Setter = set_104_TabView_IsAddTabButtonVisible;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommand":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "AddTabButtonCommand", "System.Windows.Input.ICommand");
            member.SetIsDependencyProperty();
            member.Getter = get_105_TabView_AddTabButtonCommand;
            member.Setter = set_105_TabView_AddTabButtonCommand;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommandParameter":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "AddTabButtonCommandParameter", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_106_TabView_AddTabButtonCommandParameter;
            member.Setter = set_106_TabView_AddTabButtonCommandParameter;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.AllowDropTabs":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "AllowDropTabs", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_107_TabView_AllowDropTabs;
            member.Setter = set_107_TabView_AllowDropTabs;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.CanDragTabs":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CanDragTabs", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_108_TabView_CanDragTabs;
            member.Setter = set_108_TabView_CanDragTabs;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.CanReorderTabs":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CanReorderTabs", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_109_TabView_CanReorderTabs;
            member.Setter = set_109_TabView_CanReorderTabs;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.CanTearOutTabs":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CanTearOutTabs", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_110_TabView_CanTearOutTabs;
            member.Setter = set_110_TabView_CanTearOutTabs;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.CloseButtonOverlayMode":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CloseButtonOverlayMode", "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode");
            member.SetIsDependencyProperty();
            member.Getter = get_111_TabView_CloseButtonOverlayMode;
            member.Setter = set_111_TabView_CloseButtonOverlayMode;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.SelectedIndex":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SelectedIndex", "Int32");
            member.SetIsDependencyProperty();
            member.Getter = get_112_TabView_SelectedIndex;
            member.Setter = set_112_TabView_SelectedIndex;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.SelectedItem":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_113_TabView_SelectedItem;
            member.Setter = set_113_TabView_SelectedItem;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_114_TabView_TabItemTemplate;
            member.Setter = set_114_TabView_TabItemTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplateSelector":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
            member.SetIsDependencyProperty();
            member.Getter = get_115_TabView_TabItemTemplateSelector;
            member.Setter = set_115_TabView_TabItemTemplateSelector;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabItemsSource":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabItemsSource", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_116_TabView_TabItemsSource;
            member.Setter = set_116_TabView_TabItemsSource;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooter":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabStripFooter", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_117_TabView_TabStripFooter;
            member.Setter = set_117_TabView_TabStripFooter;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooterTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabStripFooterTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_118_TabView_TabStripFooterTemplate;
            member.Setter = set_118_TabView_TabStripFooterTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeader":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabStripHeader", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_119_TabView_TabStripHeader;
            member.Setter = set_119_TabView_TabStripHeader;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeaderTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabStripHeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_120_TabView_TabStripHeaderTemplate;
            member.Setter = set_120_TabView_TabStripHeaderTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabView.TabWidthMode":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabWidthMode", "Microsoft.UI.Xaml.Controls.TabViewWidthMode");
            member.SetIsDependencyProperty();
            member.Getter = get_121_TabView_TabWidthMode;
            member.Setter = set_121_TabView_TabWidthMode;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabViewItem.Header":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Header", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_122_TabViewItem_Header;
            member.Setter = set_122_TabViewItem_Header;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabViewItem.IsClosable":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsClosable", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_123_TabViewItem_IsClosable;
            member.Setter = set_123_TabViewItem_IsClosable;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabViewItem.HeaderTemplate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
            member.SetIsDependencyProperty();
            member.Getter = get_124_TabViewItem_HeaderTemplate;
            member.Setter = set_124_TabViewItem_HeaderTemplate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabViewItem.IconSource":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
            member.SetIsDependencyProperty();
            member.Getter = get_125_TabViewItem_IconSource;
            member.Setter = set_125_TabViewItem_IconSource;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TabViewItem.TabViewTemplateSettings":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TabViewTemplateSettings", "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings");
            member.SetIsDependencyProperty();
            member.Getter = get_126_TabViewItem_TabViewTemplateSettings;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsIndeterminate", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_127_ProgressBar_IsIndeterminate;
            member.Setter = set_127_ProgressBar_IsIndeterminate;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ShowError", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_128_ProgressBar_ShowError;
            member.Setter = set_128_ProgressBar_ShowError;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "ShowPaused", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_129_ProgressBar_ShowPaused;
            member.Setter = set_129_ProgressBar_ShowPaused;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
            member.Getter = get_130_ProgressBar_TemplateSettings;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.WebView2.CanGoBack":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CanGoBack", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_131_WebView2_CanGoBack;
            member.Setter = set_131_WebView2_CanGoBack;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.WebView2.CanGoForward":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CanGoForward", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_132_WebView2_CanGoForward;
            member.Setter = set_132_WebView2_CanGoForward;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.WebView2.CoreWebView2":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "CoreWebView2", "Microsoft.Web.WebView2.Core.CoreWebView2");
            member.Getter = get_133_WebView2_CoreWebView2;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.WebView2.DefaultBackgroundColor":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "DefaultBackgroundColor", "Windows.UI.Color");
            member.SetIsDependencyProperty();
            member.Getter = get_134_WebView2_DefaultBackgroundColor;
            member.Setter = set_134_WebView2_DefaultBackgroundColor;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.WebView2.Source":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Source", "System.Uri");
            member.SetIsDependencyProperty();
            member.Getter = get_135_WebView2_Source;
            member.Setter = set_135_WebView2_Source;
            }
            break;

            case "Windows.UI.Color.A":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "A", "Byte");
            member.Getter = get_136_Color_A;
            member.Setter = set_136_Color_A;
            }
            break;

            case "Windows.UI.Color.R":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "R", "Byte");
            member.Getter = get_137_Color_R;
            member.Setter = set_137_Color_R;
            }
            break;

            case "Windows.UI.Color.G":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "G", "Byte");
            member.Getter = get_138_Color_G;
            member.Setter = set_138_Color_G;
            }
            break;

            case "Windows.UI.Color.B":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "B", "Byte");
            member.Getter = get_139_Color_B;
            member.Setter = set_139_Color_B;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
            member.Getter = get_140_TreeViewNode_Children;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Content", "Object");
            member.SetIsDependencyProperty();
            member.Getter = get_141_TreeViewNode_Content;
            member.Setter = set_141_TreeViewNode_Content;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Depth", "Int32");
            member.SetIsDependencyProperty();
            member.Getter = get_142_TreeViewNode_Depth;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HasChildren", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_143_TreeViewNode_HasChildren;
            member.SetIsReadOnly();
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "HasUnrealizedChildren", "Boolean");
            member.Getter = get_144_TreeViewNode_HasUnrealizedChildren;
            member.Setter = set_144_TreeViewNode_HasUnrealizedChildren;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
            member.SetIsDependencyProperty();
            member.Getter = get_145_TreeViewNode_IsExpanded;
            member.Setter = set_145_TreeViewNode_IsExpanded;
            }
            break;

            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
            {
            global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType xamlType = (global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
            member = new global::GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo.XamlMember(this, "Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
            member.Getter = get_146_TreeViewNode_Parent;
            member.SetIsReadOnly();
            }
            break;
            }
            return member;
        }
    }
}

#pragma warning restore 1591
