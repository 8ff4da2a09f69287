<%@ Page Language="C#" MasterPageFile="~/soldelixMasterPage.master" Inherits="Admin" Title="Administration" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <h2>Administration</h2>
    <p><label>Customer ID:</label> <asp:TextBox ID="txtCustomerId" runat="server" /></p>
    <p><label>Directory domain:</label> <asp:TextBox ID="txtADDomain" runat="server" /></p>
    <p><label>Directory user name:</label> <asp:TextBox ID="txtDomainUserName" runat="server" /></p>
    <p><label>Directory password:</label> <asp:TextBox ID="txtDomainUserPassword" runat="server" TextMode="Password" /></p>
    <p><label>SMTP server:</label> <asp:TextBox ID="txtSMTPServer" runat="server" /></p>
    <p><label>Mail from address:</label> <asp:TextBox ID="txtMailFrom" runat="server" /></p>
    <p><label>Banner URL:</label> <asp:TextBox ID="txtBannerURL" runat="server" /></p>
    <p><label>Default banner:</label> <asp:TextBox ID="txtDefBanner" runat="server" /> <asp:FileUpload ID="fupDefBanner" runat="server" /></p>
    <p><label>Banner size limit (KB):</label> <asp:TextBox ID="txtSizeLimit" runat="server" /></p>
    <p><label>Default direction:</label>
        <asp:DropDownList ID="ddlDir" runat="server">
            <asp:ListItem Value="Left">Left</asp:ListItem>
            <asp:ListItem Value="Right">Right</asp:ListItem>
        </asp:DropDownList></p>
    <p><label>Language:</label>
        <asp:DropDownList ID="ddlLang" runat="server">
            <asp:ListItem Value="en-US">English</asp:ListItem>
            <asp:ListItem Value="he-IL">Hebrew</asp:ListItem>
        </asp:DropDownList></p>
    <p><label>Send reports:</label>
        <asp:RadioButtonList ID="rbSendReport" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal">
            <asp:ListItem Value="yes">Yes</asp:ListItem>
            <asp:ListItem Value="no">No</asp:ListItem>
        </asp:RadioButtonList></p>
    <p><label>Statistics web site:</label> <asp:TextBox ID="txtStatSite" runat="server" /></p>
    <p><asp:CheckBox ID="chkEnableSignature" runat="server" Text="Automatic signatures" /></p>
    <p><asp:CheckBox ID="idEnableRedirectEncoding" runat="server" Text="Encode redirect links" /></p>
    <p><label>Licences in use:</label> <asp:Label ID="idLicenseCount" runat="server" /></p>
    <p><label>Licence file:</label> <asp:FileUpload ID="idLicenceUpdate" runat="server" /></p>
    <p><asp:Button ID="btnApply" runat="server" Text="Apply" OnClick="btnApply_Click" />
       <asp:Button ID="btnUpdateList" runat="server" Text="Global filters" OnClick="btnUpdateList_Click" /></p>
    <p><asp:Label ID="lblError" runat="server" CssClass="demo" /></p>
    <p><a href="UsersManagement.aspx">Users</a> | <a href="SignatureBuilder.aspx" target="_blank">Signature</a></p>
</asp:Content>
