<%@ Page Language="C#" Inherits="previewtemplate" %>
<!DOCTYPE html>
<html>
<head>
    <title>Mail template</title>
</head>
<body>
    <table border="1" cellpadding="8">
        <tr><td colspan="3" align="center">Top ads</td></tr>
        <tr><td>Left ads</td><td>The text of the mail</td><td>Right ads</td></tr>
        <tr><td colspan="3" align="center">Bottom ads</td></tr>
    </table>
</body>
</html>
