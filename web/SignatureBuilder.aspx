<%@ Page Language="C#" Inherits="SignatureBuilder" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head>
    <title>Signature</title>
    <link rel="stylesheet" type="text/css" href="res/site.css" />
</head>
<body>
    <form id="signatureForm" runat="server">
        <h2>Signature</h2>
        <asp:Literal ID="pnlFields" runat="server" />
        <p>Signature lines:<br /><asp:TextBox ID="txtSignatureXsl" runat="server" TextMode="MultiLine" Rows="8" Columns="100" /></p>
        <p><asp:Label ID="lblErrorReport" runat="server" /></p>
        <p><asp:Button ID="btnSaveChanges" runat="server" Text="Save" OnClick="btnSaveChanges_Click" />
            <asp:Button ID="btnSaveAndClose" runat="server" Text="Save and Close" OnClick="btnSaveAndClose_Click" />
            <asp:Button ID="btnLoad" runat="server" Text="Reload" OnClick="btnLoad_Click" /></p>
        <p>Send a test email to: <asp:TextBox ID="txtSendTestEmailTo" runat="server" />
            <asp:Button ID="btnSendTestEmail" runat="server" Text="Send Test Email" OnClick="btnSendTestEmail_Click" /></p>
    </form>
</body>
</html>
