<%@ Page Language="C#" LinePragmas="false" AutoEventWireup="false" Inherits="FilteredPageReference.Pages.HyperlinkPropertiesFilteredPageReference" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="EPiServer" Namespace="EPiServer.Web.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <script type="text/javascript">
        function Initialize() {
            var message = '<%= ErrorMessage %>';
            if (message != '') {
                alert(message);
            }
        }

        function Value(id) {
            return document.getElementById(id).value;
        }

        // Tells the server which tab is shown, and sets the return value of every link that the
        // server doesn't build: all but a page in this site.
        function OkClick() {
            var panels = document.getElementById('<%= tabView.ClientID %>').children;
            var tab = 0;
            while (panels[tab].style.display == 'none') {
                tab++;
            }
            document.getElementById('<%= activeTab.ClientID %>').value = tab;
            var link = EPi.GetDialog().returnValue = {};
            if (tab == 0) {
                link.target = Value('<%= linkframe.ClientID %>');
                if (document.getElementById('<%= linktypeexternal.ClientID %>').checked) {
                    link.href = Value('externalurl');
                } else if (document.getElementById('<%= linktypeanchor.ClientID %>').checked) {
                    link.href = '#' + Value('anchor');
                }
            } else if (tab == 1) {
                link.href = Value('documenturl');
                link.target = Value('<%= documentframe.ClientID %>');
            } else {
                link.href = 'mailto:' + Value('emailaddress');
            }
            return true;
        }
    </script>
    <EPiServerUI:TabStrip ID="actionTab" runat="server" TargetID="tabView">
        <EPiServerUI:Tab ID="WebPageTab" runat="server" Text="Web page" />
        <EPiServerUI:Tab ID="DocumentTab" runat="server" Text="Document" />
        <EPiServerUI:Tab ID="EmailTab" runat="server" Text="E-mail" />
    </EPiServerUI:TabStrip>
    <asp:Panel ID="tabView" runat="server">
        <asp:Panel ID="WebPagePanel" runat="server">
            <p><input type="radio" name="linktype" id="linktypeinternal" runat="server" checked="true" /> Page in this site:
                <EPiServer:InputPageReference ID="linkinternalurl" runat="server" /></p>
            <p><input type="radio" name="linktype" id="linktypeexternal" runat="server" /> Url: <input id="externalurl" /></p>
            <p><input type="radio" name="linktype" id="linktypeanchor" runat="server" /> Anchor: <input id="anchor" /></p>
            <p>Language: <asp:DropDownList ID="linklanguages" runat="server" /></p>
            <p>Open in: <asp:DropDownList ID="linkframe" runat="server" /></p>
        </asp:Panel>
        <asp:Panel ID="DocumentPanel" runat="server">
            <p>Document: <input id="documenturl" /></p>
            <p>Open in: <asp:DropDownList ID="documentframe" runat="server" /></p>
        </asp:Panel>
        <asp:Panel ID="EmailPanel" runat="server">
            <p>E-mail address: <input id="emailaddress" /></p>
        </asp:Panel>
    </asp:Panel>
    <input type="hidden" id="activeTab" runat="server" />
    <EPiServerUI:ToolButton ID="OkButton" runat="server" Text="OK" OnClientClick="return OkClick();" />
    <EPiServerUI:ToolButton ID="DeleteButton" runat="server" Text="Delete" OnClientClick="EPi.GetDialog().Close({ href: '' }); return false;" />
</asp:Content>
