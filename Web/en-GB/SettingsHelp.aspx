<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="SettingsHelp" Title="Help on the settings" %>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <h2>Help on the settings</h2>
    <h3>Project settings</h3>
    <dl>
        <dt>Name and business name</dt>
        <dd>The name is the project's name for developers and the folder of its artifacts; managers see the business name.</dd>
        <dt>Version number</dt>
        <dd>Each of the four parts is fixed (set by you), a branch number, a build counter, the version-control revision or a number unique in the branch tree.</dd>
        <dt>Integration</dt>
        <dd>Continuous (the version control is checked every few minutes and a change starts a build), nightly at the given hour, periodically after the given number of seconds, or only when started by hand.</dd>
        <dt>Version control</dt>
        <dd>Where the sources are checked out from, with the user name and password to use.</dd>
        <dt>Sub-projects and their directories</dt>
        <dd>Projects this project builds on; each is checked out into the given directory, and a change in one starts this project's integration.</dd>
        <dt>Build tasks</dt>
        <dd>What the build server runs, in order: solutions, web sites, copies of directories, custom scripts and tests.</dd>
        <dt>Delete artifacts older than</dt>
        <dd>How long the artifacts of successful builds are kept; locked builds keep theirs.</dd>
    </dl>
    <h3>Global settings</h3>
    <dl>
        <dt>Sub-project failures</dt>
        <dd>Whether an integration stops, or ends as failed, when one of its sub-projects fails.</dd>
        <dt>Delete artifacts older than</dt>
        <dd>The default for projects that have no period of their own.</dd>
        <dt>Sender of the e-mails</dt>
        <dd>The address password e-mails are sent from; without one, the user's own address is used.</dd>
        <dt>Build servers</dt>
        <dd>The machines that build the projects, each given by its host name and the share its artifacts are copied to. The licence limits how many there may be.</dd>
        <dt>Import projects</dt>
        <dd>Reads projects, their branches and sub-projects from an XML file exported earlier and gives them to one build server.</dd>
    </dl>
</asp:Content>
