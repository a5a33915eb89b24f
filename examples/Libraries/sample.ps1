# Sample script: two output objects and a warning.
"Hello from $($PSVersionTable.PSEdition) PowerShell $($PSVersionTable.PSVersion)"
Get-Date -Year 2026 -Month 12 -Day 13 -Format 'yyyy-MM-dd'
Write-Warning 'sample warning'
