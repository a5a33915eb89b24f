# Export script: called once per exported entry; appends what it received to export.log in the
# current directory.
param($ModificationType, $DN, $AnchorAttributes, $ChangedAttributes, $AddValues, $RemoveValues, $RunStepType, $RunStepPartition)

function Join-Values([hashtable] $table) {
    ($table.Keys | Sort-Object | ForEach-Object { $_ + '=' + ($table[$_] -join '|') }) -join ', '
}

Add-Content -Path 'export.log' -Value ("{0} {1} {2} DN={3} anchors: {4}; changed: {5}; add: {6}; remove: {7}" -f
    $RunStepType, $RunStepPartition, $ModificationType, $DN, (Join-Values $AnchorAttributes),
    (Join-Values $ChangedAttributes), (Join-Values $AddValues), (Join-Values $RemoveValues))
