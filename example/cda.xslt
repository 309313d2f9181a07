<?xml version="1.0" encoding="utf-8"?>
<!-- A small stylesheet for the example's html command: shows a CDA document's title, patient and
     each section's title and narrative text. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:cda="urn:hl7-org:v3" exclude-result-prefixes="cda">
  <xsl:output method="xml" indent="yes" omit-xml-declaration="yes"/>
  <xsl:template match="/cda:ClinicalDocument">
    <html>
      <head><title><xsl:value-of select="cda:title"/></title></head>
      <body>
        <h1><xsl:value-of select="cda:title"/></h1>
        <p>Patient: <xsl:value-of select="cda:recordTarget/cda:patientRole/cda:patient/cda:name/cda:given"/>
          <xsl:text> </xsl:text><xsl:value-of select="cda:recordTarget/cda:patientRole/cda:patient/cda:name/cda:family"/></p>
        <xsl:for-each select="cda:component/cda:structuredBody//cda:section">
          <h2><xsl:value-of select="cda:title"/></h2>
          <xsl:apply-templates select="cda:text"/>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
  <xsl:template match="cda:table"><table border="1"><xsl:apply-templates/></table></xsl:template>
  <xsl:template match="cda:thead"><thead><xsl:apply-templates/></thead></xsl:template>
  <xsl:template match="cda:tbody"><tbody><xsl:apply-templates/></tbody></xsl:template>
  <xsl:template match="cda:tr"><tr><xsl:apply-templates/></tr></xsl:template>
  <xsl:template match="cda:th"><th><xsl:apply-templates/></th></xsl:template>
  <xsl:template match="cda:td"><td><xsl:apply-templates/></td></xsl:template>
  <xsl:template match="cda:paragraph|cda:content"><p><xsl:apply-templates/></p></xsl:template>
</xsl:stylesheet>
