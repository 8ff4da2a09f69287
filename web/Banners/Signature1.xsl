<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:msxsl="urn:schemas-microsoft-com:xslt" exclude-result-prefixes="msxsl">
  <xsl:template match="/">
    <div>
      <div name="detailLine"><span style="font-weight: bold;"><xsl:value-of select="UserData/DynamicField[@name='Name']/@value" /></span></div>
      <div name="detailLine"><span style=""><xsl:value-of select="UserData/DynamicField[@name='Title']/@value" /></span></div>
      <div name="detailLine"><span style=""><xsl:value-of select="UserData/DynamicField[@name='Phone']/@value" /></span></div>
      <div name="detailLine"><span style=""><xsl:value-of select="UserData/DynamicField[@name='Email']/@value" /></span></div>
    </div>
  </xsl:template>
</xsl:stylesheet>
