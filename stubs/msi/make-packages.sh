#!/bin/bash
# Packages for the msi.dll stand-in, made with msibuild (tests and the example use it):
#   make-packages.sh product OUT.msi PRODUCTCODE VERSION ROOTDIR [Property=Value ...]   (ROOTDIR absolute, no ':' or '|')
#   make-packages.sh patch OUT.msp PRODUCTCODE PATCHCODE [Name=Value ...]   (metadata, Sequence or _QuadaRo keys)
#   make-packages.sh register STATEFILE PACKAGE.msi|PACKAGE.msp   (product installed / patch applied)
set -e
rows() { # OUT TABLE KEYCOLUMN "COLUMNS" NAME=VALUE...: a table with one (name, value) row per pair
    local out=$1 t=$2 key=$3 cols=$4; shift 4; local args=(-q "CREATE TABLE \`$t\` ($cols)")
    for kv in "$@"; do args+=(-q "INSERT INTO \`$t\` (\`$key\`, \`Value\`) VALUES ('${kv%%=*}', '${kv#*=}')"); done
    msibuild "$out" "${args[@]}"
}
case "$1" in
product)
    out=$2 code=$3 version=$4 root=$5; shift 5; rm -f "$out"
    rows "$out" Property Property '`Property` CHAR(72) NOT NULL, `Value` LONGCHAR NOT NULL PRIMARY KEY `Property`' \
        TS_PROP_SHORTPRODUCTNAME=QuadaRo "TS_PROP_THIS_VERSION=$version" "TS_PROP_PRODUCTNAME_VERSION=QuadaRo $version" \
        ARPURLINFOABOUT=http://127.0.0.1/about ProductName=QuadaRo "ProductCode=$code" "ProductVersion=$version" "$@"
    d() { echo "INSERT INTO \`Directory\` (\`Directory\`, \`Directory_Parent\`, \`DefaultDir\`) VALUES ('$1', '$2', '$3')"; } # '' is NULL
    msibuild "$out" -q 'CREATE TABLE `Directory` (`Directory` CHAR(72) NOT NULL, `Directory_Parent` CHAR(72), `DefaultDir` CHAR(255) NOT NULL PRIMARY KEY `Directory`)' \
        -q "$(d TARGETDIR '' SourceDir)" -q "$(d TS_DATA_ROOT TARGETDIR "$root")" \
        -q "$(d TS_DATA_VERSIONED_INSTALL TS_DATA_ROOT Install)" -q "$(d TS_DATA_VERSIONED_PATCHES TS_DATA_ROOT Patches)"
    msibuild "$out" -s QuadaRo QuadaRo 'Intel;1033' "{$(cat /proc/sys/kernel/random/uuid | tr a-z A-Z)}" ;;
patch)
    out=$2 product=$3 patch=$4; shift 4; rm -f "$out"
    declare -A v=([DisplayName]="Update $patch" [Description]="Test update" [AllowRemoval]=1 [MoreInfoURL]=http://127.0.0.1/info
        [Sequence]=1.0.0.1 [VERSION]=8.8.1234.5678 [RTMBUILD]=5678 [DEPLOYED]=2024-01-01 [ISBAD]=0 [ISCRITICAL]=0 [UPDATENUM]=1
        [ISREBASED]=0 [FULLBASEVERSION]=8.8.1234.5678 [DeploymentType]=0)
    for kv in "$@"; do v[${kv%%=*}]=${kv#*=}; done
    meta=() own=()
    for k in "${!v[@]}"; do case $k in DisplayName|Description|AllowRemoval|MoreInfoURL) meta+=("$k=${v[$k]}");; Sequence) ;; *) own+=("$k=${v[$k]}");; esac; done
    rows "$out" MsiPatchMetadata Property '`Company` CHAR(72), `Property` CHAR(72) NOT NULL, `Value` LONGCHAR NOT NULL PRIMARY KEY `Company`, `Property`' "${meta[@]}"
    rows "$out" _QuadaRo Key '`Key` CHAR(72) NOT NULL, `Value` LONGCHAR PRIMARY KEY `Key`' "${own[@]}"
    msibuild "$out" -q 'CREATE TABLE `MsiPatchSequence` (`PatchFamily` CHAR(72) NOT NULL, `Product_` CHAR(72), `Sequence` CHAR(72) NOT NULL, `Attributes` INT PRIMARY KEY `PatchFamily`, `Product_`)' \
        -q "INSERT INTO \`MsiPatchSequence\` (\`PatchFamily\`, \`Product_\`, \`Sequence\`, \`Attributes\`) VALUES ('QuadaRo', '$product', '${v[Sequence]}', 0)"
    msibuild "$out" -s "${v[DisplayName]}" QuadaRo "$product" "$patch" ;;
register)
    state=$2 pkg=$(realpath "$3"); info=$(msiinfo suminfo "$pkg")
    if [[ $pkg == *.msp ]]; then
        target=$(sed -n 's/^Template: //p' <<<"$info"); target=${target%%;*}
        code=$(sed -n 's/^Revision number (UUID): \({[^}]*}\).*/\1/p' <<<"$info")
        dir=$(realpath "$(dirname "$state")"); cp "$pkg" "$dir/$code.msp" # the cached copy, as MsiApplyPatch keeps one
        printf 'patch\t%s\t%s\t%s\n' "$target" "$code" "$dir/$code.msp" >>"$state"
    else
        prop() { msiinfo export "$pkg" Property | tr -d '\r' | awk -F'\t' -v p="$1" '$1==p {print $2}'; }
        printf 'product\t%s\t%s\t%s\n' "$(prop ProductCode)" "$pkg" "$(prop ProductVersion)" >>"$state"
    fi ;;
*) sed -n '2,5p' "$0"; exit 2 ;;
esac
