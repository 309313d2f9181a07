<?xml version="1.0" encoding="utf-8"?>
<!-- A patient's exported record (BPSEHRV2) as an HTML page: a heading per module and a table per
     record. Notes, scans, letters and reports are saved as files in the attachments folder. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:variable name="patient" select="/BPSEHRV2/Demographics/Patient[1]"/>
  <xsl:variable name="name" select="concat(normalize-space($patient/SURNAME), ', ', normalize-space($patient/FIRSTNAME), ' (', normalize-space($patient/INTERNALID), ')')"/>

  <xsl:template match="/BPSEHRV2">
    <!-- No head element: the processor would declare the writer's encoding (UTF-16) in one. -->
    <html>
      <title><xsl:value-of select="$name"/></title>
      <body>
        <h1><xsl:value-of select="$name"/></h1>
        <p>Exported <xsl:value-of select="ExportDate"/> by <xsl:value-of select="ELLERAProduct"/>&#160;<xsl:value-of select="ELLERAVersion"/>.
          Attachments are in the folder "<xsl:value-of select="$name"/>".</p>
        <xsl:apply-templates select="*[not(self::ELLERAVersion or self::ELLERAProduct or self::ExportDate)]"/>
      </body>
    </html>
  </xsl:template>

  <!-- A module holds records, or (Practice) its values directly. -->
  <xsl:template match="/BPSEHRV2/*">
    <h2><xsl:value-of select="local-name()"/></h2>
    <xsl:choose>
      <xsl:when test="not(*)"><p>None</p></xsl:when>
      <xsl:when test="*[*]">
        <xsl:for-each select="*"><xsl:call-template name="record"/></xsl:for-each>
      </xsl:when>
      <xsl:otherwise><xsl:call-template name="record"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template name="record">
    <table border="1">
      <xsl:for-each select="*">
        <tr>
          <th><xsl:value-of select="local-name()"/></th>
          <td>
            <xsl:choose>
              <xsl:when test="(* or self::VISITNOTES or self::CONTENT or self::REPORTBODY) and normalize-space(.) != ''">(attachment)</xsl:when>
              <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
            </xsl:choose>
          </td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
