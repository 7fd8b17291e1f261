<%@ Page Language="C#" %>
<%@ Register TagPrefix="VelnoRa" TagName="Navigation" Src="~/_controltemplates/Navigation/VelnoRa.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Intranet</title></head>
<body>
  <header id="top">
    <VelnoRa:Navigation runat="server" navigationType="Main" Source="Term Store" TermStoreName="Managed Metadata Service" TermStoreGroup="~Site Collection~" TermSet="Navigation" CssClass="navbar-nav" SecurityTrimming="true" CacheTimeoutInHours="12" />
  </header>
  <div id="breadcrumb">
    <VelnoRa:Navigation runat="server" navigationType="Breadcrumb" Source="Term Store" TermStoreName="Managed Metadata Service" TermStoreGroup="~Site Collection~" TermSet="Navigation" CssClass="crumbs" SecurityTrimming="true" CacheTimeoutInHours="12" />
  </div>
  <div id="left">
    <VelnoRa:Navigation runat="server" navigationType="Left" Source="Term Store" TermStoreName="Managed Metadata Service" TermStoreGroup="~Site Collection~" TermSet="Navigation" CssClass="sidebar" SecurityTrimming="true" CacheTimeoutInHours="12" />
  </div>
  <div id="content">Page content</div>
</body>
</html>
