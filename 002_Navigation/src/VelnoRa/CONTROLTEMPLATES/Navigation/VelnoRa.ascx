<%@ Control Language="C#" AutoEventWireup="true" Inherits="VelnoRa.CONTROLTEMPLATES.Navigation.VelnoRa" %>
<asp:Panel ID="pnlNavigationControl" runat="server"><asp:Literal ID="litNavigation" runat="server" /></asp:Panel>
