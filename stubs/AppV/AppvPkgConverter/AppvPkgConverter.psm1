# Stand-in for AppvPkgConverter, the PowerShell module of the App-V 5 sequencer (a Windows program that
# can't be had here), which converts App-V 4.x packages to App-V 5. Only the command the catalog's
# App-V upgrade calls. Converting needs the sequencer itself, so every package is reported as not
# convertible here, as a terminating error naming it; nothing is written to the destination.
function ConvertFrom-AppvLegacyPackage
{
    [CmdletBinding()]
    param(
        [Parameter(Mandatory = $true)][string]$SourcePath,
        [Parameter(Mandatory = $true)][string]$DestinationPath
    )
    $PSCmdlet.ThrowTerminatingError([Management.Automation.ErrorRecord]::new(
        [NotSupportedException]::new("The App-V 4.x package in '$SourcePath' is not convertible here: the App-V sequencer is not installed."),
        'AppvSequencerMissing', 'NotInstalled', $SourcePath))
}

Export-ModuleMember -Function ConvertFrom-AppvLegacyPackage
