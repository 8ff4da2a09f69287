<%@ Page Language="C#" MasterPageFile="~/soldelixMasterPage.master" Inherits="AdsetProperties_" Title="Ad set properties" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <script type="text/javascript">
        // The protocol is chosen in the list beside the link box: the box keeps the address alone.
        function checkField(field) {
            field.value = field.value.replace(/^\s+|\s+$/g, "").replace(/^(https?:\/\/|mailto:)/i, "");
        }
        function openPopup(url, height, width) {
            window.open(url, "_blank", "directories=no,height=" + height + ",width=" + width + ",status=no,toolbar=no,menubar=no,location=no,scrollbars=yes");
        }
        function ShowBannerSelectionDialog(itemId) {
            openPopup("BannersPreview.aspx?itemId=" + itemId, 500, 600);
        }
        function ShowAdtextEditor(itemId) {
            openPopup("FormAdwPopup.aspx?itemId=" + itemId, 400, 500);
        }
        function IMG1_onclick() {
            openPopup("AdsetPreview.aspx", 500, 500);
        }
    </script>
    <h2>Ad set of <%= Server.HtmlEncode(CampaignName) %></h2>
    <p><label>Position:</label>
        <asp:DropDownList ID="lstPositions" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstPositions_SelectedIndexChanged">
            <asp:ListItem Value="Left">Left</asp:ListItem>
            <asp:ListItem Value="Right">Right</asp:ListItem>
            <asp:ListItem Value="Top">Top</asp:ListItem>
            <asp:ListItem Value="Bottom">Bottom</asp:ListItem>
        </asp:DropDownList></p>
    <p><label>Ads per mail:</label>
        <asp:RadioButton ID="rbOne" runat="server" GroupName="adsPerMail" Text="1" AutoPostBack="true" OnCheckedChanged="rbOne_CheckedChanged" />
        <img id="imgrbone" runat="server" src="" alt="" />
        <asp:RadioButton ID="rbTwo" runat="server" GroupName="adsPerMail" Text="2" AutoPostBack="true" OnCheckedChanged="rbTwo_CheckedChanged" />
        <img id="imgrbtwo" runat="server" src="" alt="" />
        <asp:RadioButton ID="rbThree" runat="server" GroupName="adsPerMail" Text="3" AutoPostBack="true" OnCheckedChanged="rbThree_CheckedChanged" />
        <img id="imgrbthree" runat="server" src="" alt="" /></p>
    <p><label>Banner type:</label>
        <asp:DropDownList ID="lstBannerTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstBannerTypes_SelectedIndexChanged">
            <asp:ListItem Value="Standard">Banner</asp:ListItem>
            <asp:ListItem Value="AdText">Text ad</asp:ListItem>
        </asp:DropDownList></p>
    <p><asp:Label ID="lblSizeChecking" runat="server" /></p>
    <table>
        <tr><td><asp:Label ID="lblItem1" runat="server" Text="Ad 1" /></td>
            <td><asp:ImageButton ID="btnAddEdit1" runat="server" AlternateText="Choose" OnClick="btnAddEdit1_Click" />
                <asp:ImageButton ID="btnDelete1" runat="server" AlternateText="Remove" OnClick="btnDelete1_Click" /></td>
            <td><asp:Label ID="lblLinkUrl1" runat="server" Text="Link:" /></td>
            <td><asp:DropDownList ID="lstLinkType1" runat="server"><asp:ListItem Value="http://">http://</asp:ListItem><asp:ListItem Value="mailto:">mailto:</asp:ListItem></asp:DropDownList>
                <asp:TextBox ID="txtLinkUrl" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblItem2" runat="server" Text="Ad 2" /></td>
            <td><asp:ImageButton ID="btnAddEdit2" runat="server" AlternateText="Choose" OnClick="btnAddEdit2_Click" />
                <asp:ImageButton ID="btnDelete2" runat="server" AlternateText="Remove" OnClick="btnDelete2_Click" /></td>
            <td><asp:Label ID="lblLinkUrl2" runat="server" Text="Link:" /></td>
            <td><asp:DropDownList ID="lstLinkType2" runat="server"><asp:ListItem Value="http://">http://</asp:ListItem><asp:ListItem Value="mailto:">mailto:</asp:ListItem></asp:DropDownList>
                <asp:TextBox ID="txtLinkUrl2" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblItem3" runat="server" Text="Ad 3" /></td>
            <td><asp:ImageButton ID="btnAddEdit3" runat="server" AlternateText="Choose" OnClick="btnAddEdit3_Click" />
                <asp:ImageButton ID="btnDelete3" runat="server" AlternateText="Remove" OnClick="btnDelete3_Click" /></td>
            <td><asp:Label ID="lblLinkUrl3" runat="server" Text="Link:" /></td>
            <td><asp:DropDownList ID="lstLinkType3" runat="server"><asp:ListItem Value="http://">http://</asp:ListItem><asp:ListItem Value="mailto:">mailto:</asp:ListItem></asp:DropDownList>
                <asp:TextBox ID="txtLinkUrl3" runat="server" /></td></tr>
    </table>
    <asp:TextBox ID="txtLinkUrl1" runat="server" Visible="false" />
    <p><asp:ImageButton ID="ImageButton1" runat="server" AlternateText="Preview" OnClick="ImageButton1_Click" /></p>
    <p><asp:ImageButton ID="idBack" runat="server" AlternateText="Back" OnClick="OnBack_Click" />
       <asp:ImageButton ID="btnOK" runat="server" AlternateText="OK" OnClick="btnOK_Click" /></p>
</asp:Content>
