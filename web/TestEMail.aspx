<%@ Page Language="C#" MasterPageFile="~/soldelixMasterPage.master" Inherits="TestEMail" Title="Test mail" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <h2>Test mail for <%= Server.HtmlEncode(CampaignName) %></h2>
    <p><label>Send a test mail to:</label> <asp:TextBox ID="txtEMail" runat="server" />
       <asp:Button ID="btnSend" runat="server" Text="Send" OnClick="btnSend_Click" />
       <a href="previewnew.aspx" target="_blank">Preview</a></p>
    <p><asp:Label ID="lblStatus" runat="server" /></p>
    <p><asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
       <asp:Button ID="btnFinish" runat="server" Text="Finish" OnClick="btnFinish_Click" /></p>
</asp:Content>
