<%@ Page Language="C#" Inherits="FormAdwPopup" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Text ad</title>
    <link rel="stylesheet" type="text/css" href="res/site.css" />
    <script type="text/javascript">
        // Keeps the field within max characters and shows how many are left.
        function textCounter(fieldId, counterId, max) {
            var field = document.getElementById(fieldId);
            if (field.value.length > max) {
                field.value = field.value.substring(0, max);
            }
            document.getElementById(counterId).innerHTML = max - field.value.length;
        }
    </script>
</head>
<body>
    <form id="adTextForm" runat="server">
        <h2>Text ad</h2>
        <p><label>Title:</label> <asp:TextBox ID="txtTitle" runat="server" /> <asp:Label ID="lblCntTitle" runat="server" /></p>
        <p><label>First line:</label> <asp:TextBox ID="txtFirst" runat="server" /> <asp:Label ID="lblCnt1" runat="server" /></p>
        <p><label>Second line:</label> <asp:TextBox ID="txtSecond" runat="server" /> <asp:Label ID="lblCnt2" runat="server" /></p>
        <p><label>Link text:</label> <asp:TextBox ID="txtLink" runat="server" /> <asp:Label ID="lblCntLink" runat="server" /></p>
        <p><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
           <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" /></p>
    </form>
</body>
</html>
