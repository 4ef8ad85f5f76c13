<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <table>
      <tr><th>Name</th><th>Age</th></tr>
      <xsl:for-each select="People/Person">
        <tr><td><xsl:value-of select="Name" /></td><td><xsl:value-of select="Age" /></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
