# Schema script: one hashtable per object type.
@{
    objtype    = 'person'
    attributes = @(
        'name=id,type=string,anchor=true',
        'name=displayName,type=string',
        'name=age,type=integer',
        'name=proxyAddresses,type=string,multivalue=true'
    )
}
