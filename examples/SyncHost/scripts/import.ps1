# Import script: one hashtable per entry, a page of at most $PageSize entries after the first
# $ImportLastCount. A full import adds every person; a delta import updates them.
param($RunStepType, $RunStepPartition, $PageSize, $ImportLastCount)

$people = @(
    @{ id = 'u1'; displayName = 'Ann Lee'; age = 34; proxy = 'smtp:ann@example.org' },
    @{ id = 'u2'; displayName = 'Bo Chen'; age = 41; proxy = 'smtp:bo@example.org' },
    @{ id = 'u3'; displayName = 'Cy Diaz'; age = 29; proxy = 'smtp:cy@example.org' }
)

foreach ($p in $people | Select-Object -Skip ([int]$ImportLastCount) -First ([int]$PageSize)) {
    $entry = @{ '.objectType' = 'person'; id = $p.id; displayName = $p.displayName; age = $p.age }
    if ($RunStepType -eq 'Full') {
        $entry['.ObjectModificationType'] = 'Add'
        $entry['proxyAddresses|insert'] = @($p.proxy)
    } else {
        $entry['.ObjectModificationType'] = 'Update'
        $entry['proxyAddresses|insert'] = @($p.proxy.Replace('smtp:', 'sip:'))
        $entry['proxyAddresses|remove'] = @($p.proxy)
    }
    $entry
}
